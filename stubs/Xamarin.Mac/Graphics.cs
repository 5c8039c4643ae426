// Stand-in for the macOS host (CoreGraphics, CoreAnimation): geometry and colours as plain values.
// Nothing is drawn.

namespace CoreGraphics
{
    public struct CGSize
    {
        public CGSize(nfloat width, nfloat height) { Width = width; Height = height; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public struct CGRect
    {
        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
        public nfloat X { get; set; }
        public nfloat Y { get; set; }
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
        public CGSize Size => new CGSize(Width, Height);
    }

    public class CGColor
    {
        internal CGColor(nfloat red, nfloat green, nfloat blue) { Components = new[] { red, green, blue }; }
        public nfloat[] Components { get; }
    }
}

namespace CoreAnimation
{
    public class CALayer : Foundation.NSObject
    {
        public CoreGraphics.CGColor BackgroundColor { get; set; }
    }
}
