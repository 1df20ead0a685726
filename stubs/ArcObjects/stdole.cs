// A stand-in for ArcMap and its ArcObjects libraries: the OLE font and picture types (stdole) that
// symbols hold. Only what the add-in and its host need.
using System;
using System.Drawing;

namespace stdole
{
    public interface IFontDisp
    {
        string Name { get; set; }
        decimal Size { get; set; }
    }

    [Serializable]
    public class StdFontClass : IFontDisp
    {
        public string Name { get; set; }
        public decimal Size { get; set; } = 8;
    }

    public interface IPictureDisp
    {
        /// <summary>
        /// An HBITMAP of the picture.
        /// </summary>
        IntPtr Handle { get; }
    }

    /// <summary>
    /// A picture over a bitmap; the bitmap is kept (and serialized) and each Handle read hands out
    /// a new HBITMAP made from it.
    /// </summary>
    [Serializable]
    public class StdPictureClass : IPictureDisp
    {
        private readonly Bitmap _bitmap;

        public StdPictureClass(Bitmap bitmap) => _bitmap = bitmap;

        public IntPtr Handle => _bitmap.GetHbitmap();
    }
}
