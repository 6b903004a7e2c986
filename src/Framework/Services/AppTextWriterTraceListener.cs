using System.Diagnostics;
using System.IO;

namespace Lorvivo.XmlDataEntry.Framework.Services
{
  /// <summary>
  /// Writes trace output to Log.txt under local application data\LORVIVO\Data Entry. Each new
  /// listener overwrites the file.
  /// </summary>
  public class AppTextWriterTraceListener : TextWriterTraceListener
  {

    private StreamWriter _writer;

    public AppTextWriterTraceListener()
    {
      string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
      path = Path.Combine(path, "LORVIVO", "Data Entry");
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }

      path = Path.Combine(path, "Log.txt");
      _writer = new StreamWriter(path);
      Writer = _writer;
    }

    public override void Close()
    {
      base.Close();
      // Closes the stream after the base listener has let it go; a second Close finds it gone.
      _writer?.Close();
      _writer = null;

    }

  }
}
