using System.Drawing;
using System.IO;

namespace Logik.Basis.Dms.PreviewRenderer
{
    /// <summary>
    /// Erzeugt die Vorschau einer Datei; null, wenn es keine gibt.
    /// </summary>
    public interface IPreviewRenderer
    {
        Bitmap RenderPreview(string DateiPfad);

        Bitmap RenderPreview(Stream Stream);
    }
}
