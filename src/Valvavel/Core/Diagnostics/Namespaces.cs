// The namespace Valvavel.Core.Diagnostics (the data tools import it beside Valvavel.Core.Persistence);
// the loggers are in VALVAVEL.Core.Diagnostics.LoggingV4.
namespace Valvavel.Core.Diagnostics
{
}
