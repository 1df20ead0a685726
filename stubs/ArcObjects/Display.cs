// A stand-in for ArcMap and its ArcObjects libraries: colours and symbols (ESRI.ArcGIS.Display).
// Only what the add-in and its host need. A new symbol holds a colour (black), width or size 1
// and the solid or circle style; a picture symbol has no picture, background or transparency
// colour until they are set.
using System;
using stdole;

namespace ESRI.ArcGIS.Display
{
    #region Colours

    public interface IColor
    {
        /// <summary>
        /// Red + green * 256 + blue * 65536.
        /// </summary>
        int RGB { get; set; }
        byte Transparency { get; set; }
    }

    public interface IRgbColor : IColor
    {
        int Red { get; set; }
        int Green { get; set; }
        int Blue { get; set; }
    }

    [Serializable]
    public class RgbColorClass : IRgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }

        /// <summary>
        /// 255 is opaque, 0 fully transparent.
        /// </summary>
        public byte Transparency { get; set; } = 255;

        public int RGB
        {
            get { return Red + Green * 256 + Blue * 65536; }
            set
            {
                Red = value & 0xFF;
                Green = (value >> 8) & 0xFF;
                Blue = (value >> 16) & 0xFF;
            }
        }
    }

    #endregion Colours

    #region Symbols

    /// <summary>
    /// ISymbol has no members in this stub, unlike ArcObjects, whose ISymbol draws through SetupDC,
    /// Draw and ResetDC, so nothing here can render a symbol.
    /// </summary>
    public interface ISymbol
    {
    }

    public interface IFillSymbol : ISymbol
    {
        IColor Color { get; set; }
        ILineSymbol Outline { get; set; }
    }

    public interface ILineSymbol : ISymbol
    {
        IColor Color { get; set; }
        double Width { get; set; }
    }

    public interface IMarkerSymbol : ISymbol
    {
        IColor Color { get; set; }
        double Size { get; set; }
        double Angle { get; set; }
    }

    public enum esriSimpleFillStyle
    {
        esriSFSSolid,
        esriSFSNull,
        esriSFSHollow,
        esriSFSHorizontal,
        esriSFSVertical,
        esriSFSForwardDiagonal,
        esriSFSBackwardDiagonal,
        esriSFSCross,
        esriSFSDiagonalCross
    }

    public enum esriSimpleLineStyle
    {
        esriSLSSolid,
        esriSLSDash,
        esriSLSDot,
        esriSLSDashDot,
        esriSLSDashDotDot,
        esriSLSNull,
        esriSLSInsideFrame
    }

    public enum esriSimpleMarkerStyle
    {
        esriSMSCircle,
        esriSMSSquare,
        esriSMSCross,
        esriSMSX,
        esriSMSDiamond
    }

    public interface ISimpleFillSymbol : IFillSymbol
    {
        esriSimpleFillStyle Style { get; set; }
    }

    public interface ISimpleLineSymbol : ILineSymbol
    {
        esriSimpleLineStyle Style { get; set; }
    }

    public interface ISimpleMarkerSymbol : IMarkerSymbol
    {
        esriSimpleMarkerStyle Style { get; set; }
        bool Outline { get; set; }
        IColor OutlineColor { get; set; }
        double OutlineSize { get; set; }
    }

    public interface ICharacterMarkerSymbol : IMarkerSymbol
    {
        IFontDisp Font { get; set; }
        int CharacterIndex { get; set; }
    }

    public interface IPictureMarkerSymbol : IMarkerSymbol
    {
        IPictureDisp Picture { get; set; }
        IColor BitmapTransparencyColor { get; set; }
        IColor BackgroundColor { get; set; }
    }

    public interface IPictureFillSymbol : IFillSymbol
    {
        IPictureDisp Picture { get; set; }
        IColor BitmapTransparencyColor { get; set; }
        IColor BackgroundColor { get; set; }
    }

    public interface IPictureLineSymbol : ILineSymbol
    {
        IPictureDisp Picture { get; set; }
        IColor BitmapTransparencyColor { get; set; }
        IColor BackgroundColor { get; set; }
    }

    [Serializable]
    public class SimpleFillSymbolClass : ISimpleFillSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public ILineSymbol Outline { get; set; } = new SimpleLineSymbolClass();
        public esriSimpleFillStyle Style { get; set; }
    }

    [Serializable]
    public class SimpleLineSymbolClass : ISimpleLineSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public double Width { get; set; } = 1;
        public esriSimpleLineStyle Style { get; set; }
    }

    [Serializable]
    public class SimpleMarkerSymbolClass : ISimpleMarkerSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public double Size { get; set; } = 1;
        public double Angle { get; set; }
        public esriSimpleMarkerStyle Style { get; set; }
        public bool Outline { get; set; }
        public IColor OutlineColor { get; set; } = new RgbColorClass();
        public double OutlineSize { get; set; } = 1;
    }

    /// <summary>
    /// The font starts as the system's sans-serif family, 8 points.
    /// </summary>
    [Serializable]
    public class CharacterMarkerSymbolClass : ICharacterMarkerSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public double Size { get; set; } = 1;
        public double Angle { get; set; }
        public IFontDisp Font { get; set; } = new StdFontClass { Name = System.Drawing.FontFamily.GenericSansSerif.Name };
        public int CharacterIndex { get; set; }
    }

    [Serializable]
    public class PictureMarkerSymbolClass : IPictureMarkerSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public double Size { get; set; } = 1;
        public double Angle { get; set; }
        public IPictureDisp Picture { get; set; }
        public IColor BitmapTransparencyColor { get; set; }
        public IColor BackgroundColor { get; set; }
    }

    [Serializable]
    public class PictureFillSymbolClass : IPictureFillSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public ILineSymbol Outline { get; set; } = new SimpleLineSymbolClass();
        public IPictureDisp Picture { get; set; }
        public IColor BitmapTransparencyColor { get; set; }
        public IColor BackgroundColor { get; set; }
    }

    [Serializable]
    public class PictureLineSymbolClass : IPictureLineSymbol
    {
        public IColor Color { get; set; } = new RgbColorClass();
        public double Width { get; set; } = 1;
        public IPictureDisp Picture { get; set; }
        public IColor BitmapTransparencyColor { get; set; }
        public IColor BackgroundColor { get; set; }
    }

    #endregion Symbols
}
