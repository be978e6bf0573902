// The namespace Valvavel.Core.Diagnostics (part 003 imports it beside Valvavel.Core.Persistence);
// the loggers are in VALVAVEL.Core.Diagnostics.LoggingV4.
namespace Valvavel.Core.Diagnostics
{
}
