using System.IO;

namespace Lannetra.Components.ElsterUtilities
{
  public static class FileUtils
  {
    /// <summary>
    /// The folder of the ELSTER databases below a data path: the data path itself when it already
    /// holds a database, its subfolder "Elster" otherwise.
    /// </summary>
    public static string GetValidElsterDatabaseSubdirectory(string basePath)
    {
      if (File.Exists(Path.Combine(basePath, "Elster.sdb")) || File.Exists(Path.Combine(basePath, "Magpie.sdb")))
      {
        return basePath;
      }

      return Path.Combine(basePath, "Elster");
    }

    /// <summary>Copies the template as fileName into the target folder unless the file is there; true when it is there afterwards.</summary>
    public static bool AssureExistingFileInTargetPath(string sourcePath, string targetPath, string fileName, string templateName)
    {
      var targetFile = Path.Combine(targetPath, fileName);
      var templateFile = Path.Combine(sourcePath, templateName);
      if (!File.Exists(targetFile) && File.Exists(templateFile))
      {
        File.Copy(templateFile, targetFile);
      }

      return File.Exists(targetFile);
    }
  }
}
