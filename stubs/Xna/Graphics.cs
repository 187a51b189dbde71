// Stand-in for the XNA Framework 3.1 graphics (Microsoft.Xna.Framework.Graphics), a renderer that cannot be had here.
// A plain renderer: the back buffer is a System.Drawing bitmap that SpriteBatch draws into. Only what src/ calls.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

namespace Microsoft.Xna.Framework.Graphics
{
    using Graphics = System.Drawing.Graphics;

    public enum DeviceType { Hardware, Reference }
    public enum MultiSampleType { None }
    public enum SurfaceFormat { Color }
    public enum SpriteBlendMode { None, AlphaBlend }
    public enum SpriteSortMode { Deferred, Immediate }
    public enum SaveStateMode { None }
    public enum SpriteEffects { None }
    public enum ImageFileFormat { Bmp, Png }

    public struct Color
    {
        public byte R, G, B, A;
        public Color(byte r, byte g, byte b, byte a) { R = r; G = g; B = b; A = a; }
        public Color(Vector4 v) : this(ToByte(v.X), ToByte(v.Y), ToByte(v.Z), ToByte(v.W)) { }
        static byte ToByte(float f) { return (byte)Math.Round(MathHelper.Clamp(f, 0, 1) * 255); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color GreenYellow { get { return new Color(173, 255, 47, 255); } }
        public static Color DeepSkyBlue { get { return new Color(0, 191, 255, 255); } }
        internal System.Drawing.Color ToDrawing() { return System.Drawing.Color.FromArgb(A, R, G, B); }
    }

    public struct Viewport
    {
        public int Width, Height;
    }

    public class PresentationParameters
    {
        public int BackBufferWidth, BackBufferHeight;
        public SurfaceFormat BackBufferFormat;
        public MultiSampleType MultiSampleType;
    }

    public class GraphicsDevice
    {
        internal Bitmap m_BackBuffer = new Bitmap(1, 1);
        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; private set; }

        internal GraphicsDevice(PresentationParameters pp) { PresentationParameters = pp; }

        internal void Resize(int width, int height)
        {
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            Viewport = new Viewport { Width = width, Height = height };
            lock (m_BackBuffer) m_BackBuffer = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        }

        public void Clear(Color color)
        {
            lock (m_BackBuffer)
                using (Graphics g = Graphics.FromImage(m_BackBuffer)) g.Clear(color.ToDrawing());
        }

        public void ResolveBackBuffer(ResolveTexture2D target) { CopyBackBuffer(target.m_Bitmap); }

        // Copies the back buffer, between the frame's drawing calls, into a bitmap of its size.
        internal void CopyBackBuffer(Bitmap target)
        {
            lock (m_BackBuffer)
                using (Graphics g = Graphics.FromImage(target)) g.DrawImageUnscaled(m_BackBuffer, 0, 0);
        }
    }

    public class Texture2D : IDisposable
    {
        internal Bitmap m_Bitmap;
        internal Texture2D(Bitmap bitmap) { m_Bitmap = bitmap; }
        public int Width { get { return m_Bitmap.Width; } }
        public int Height { get { return m_Bitmap.Height; } }

        /// <summary>
        /// The device argument is not used; System.Drawing reads the file and copies it into a new
        /// bitmap.
        /// </summary>
        public static Texture2D FromFile(GraphicsDevice device, string file)
        {
            using (Bitmap b = new Bitmap(file)) return new Texture2D(new Bitmap(b));
        }

        // Packed as XNA's SurfaceFormat.Color: alpha in the high byte, then red, green, blue.
        public void GetData<T>(T[] data) where T : struct
        {
            // Only uint arrays work here, and other element types fail the cast, whereas XNA's
            // GetData also fills arrays of Color.
            for (int y = 0, i = 0; y < Height; y++)
                for (int x = 0; x < Width && i < data.Length; x++, i++)
                    data[i] = (T)(object)(uint)m_Bitmap.GetPixel(x, y).ToArgb();
        }

        public void Dispose() { m_Bitmap.Dispose(); }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
            : base(new Bitmap(width, height, PixelFormat.Format32bppArgb)) { }

        public void Save(string filename, ImageFileFormat format)
        {
            m_Bitmap.Save(filename, format == ImageFileFormat.Bmp ? ImageFormat.Bmp : ImageFormat.Png);
        }
    }

    public class SpriteFont
    {
        internal readonly Font m_Font;
        static readonly Graphics s_Measure = Graphics.FromImage(new Bitmap(1, 1));
        internal SpriteFont(Font font) { m_Font = font; }
        public int LineSpacing { get { return (int)Math.Ceiling(m_Font.GetHeight(96)); } }
        public Vector2 MeasureString(string text)
        {
            lock (s_Measure)
            {
                SizeF size = s_Measure.MeasureString(text, m_Font, PointF.Empty, StringFormat.GenericTypographic);
                return new Vector2(size.Width, Math.Max(size.Height, LineSpacing));
            }
        }
    }

    public class SpriteBatch : IDisposable
    {
        readonly GraphicsDevice m_Device;
        Graphics m_Graphics;
        Matrix m_Matrix;

        public SpriteBatch(GraphicsDevice device) { m_Device = device; }

        public void Begin(SpriteBlendMode blend) { Begin(blend, SpriteSortMode.Deferred, SaveStateMode.None, Matrix.Identity); }

        /// <summary>
        /// The sort mode and save-state mode are ignored, and so in effect is the blend mode. Each
        /// sprite is drawn into the bitmap at once with alpha blending, while XNA queues sprites
        /// until End under Deferred and draws them opaque under SpriteBlendMode.None.
        /// </summary>
        public void Begin(SpriteBlendMode blend, SpriteSortMode sort, SaveStateMode state, Matrix matrix)
        {
            System.Threading.Monitor.Enter(m_Device.m_BackBuffer);
            m_Graphics = Graphics.FromImage(m_Device.m_BackBuffer);
            m_Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            m_Matrix = matrix;
        }

        public void End()
        {
            m_Graphics.Dispose();
            m_Graphics = null;
            System.Threading.Monitor.Exit(m_Device.m_BackBuffer);
        }

        public void Draw(Texture2D texture, Rectangle dest, Color color) { Draw(texture, dest, null, color); }

        public void Draw(Texture2D texture, Rectangle dest, Rectangle? source, Color color)
        {
            Draw(texture, dest, source, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }

        /// <summary>
        /// The layer depth and the effects are ignored, so sprites overlap in the order they are
        /// called.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle dest, Rectangle? source, Color color, float rotation, Vector2 origin, SpriteEffects effects, float depth)
        {
            Rectangle src = source ?? new Rectangle(0, 0, texture.Width, texture.Height);
            if (Place(new Vector2(dest.X, dest.Y), rotation, origin, new Vector2(dest.Width / (float)src.Width, dest.Height / (float)src.Height)))
                Blit(texture, src, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color)
        {
            Draw(texture, position, source, color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth)
        {
            Draw(texture, position, source, color, rotation, origin, new Vector2(scale, scale), effects, depth);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float depth)
        {
            if (Place(position, rotation, origin, scale))
                Blit(texture, source ?? new Rectangle(0, 0, texture.Width, texture.Height), color);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            DrawString(font, text, position, color, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float depth)
        {
            if (!Place(position, rotation, origin, new Vector2(scale, scale))) return;
            using (SolidBrush brush = new SolidBrush(color.ToDrawing()))
                m_Graphics.DrawString(text, font.m_Font, brush, 0, 0, StringFormat.GenericTypographic);
        }

        // The batch's matrix, then position, rotation about the origin and scale, as XNA orders them.
        // False when the sprite is scaled to nothing, and so not drawn.
        bool Place(Vector2 position, float rotation, Vector2 origin, Vector2 scale)
        {
            if (scale.X == 0 || scale.Y == 0) return false;
            // Only the 2D part of the batch matrix is kept here, which is M11, M12, M21 and M22
            // plus the M41 and M42 translation. XNA applies the whole matrix to each sprite.
            m_Graphics.Transform = new System.Drawing.Drawing2D.Matrix(m_Matrix.M11, m_Matrix.M12, m_Matrix.M21, m_Matrix.M22, m_Matrix.M41, m_Matrix.M42);
            m_Graphics.TranslateTransform(position.X, position.Y);
            m_Graphics.RotateTransform(rotation * 180f / (float)Math.PI);
            m_Graphics.ScaleTransform(scale.X, scale.Y);
            m_Graphics.TranslateTransform(-origin.X, -origin.Y);
            return true;
        }

        void Blit(Texture2D texture, Rectangle src, Color color)
        {
            using (ImageAttributes tint = new ImageAttributes())
            {
                ColorMatrix cm = new ColorMatrix();
                cm.Matrix00 = color.R / 255f; cm.Matrix11 = color.G / 255f; cm.Matrix22 = color.B / 255f; cm.Matrix33 = color.A / 255f;
                tint.SetColorMatrix(cm);
                m_Graphics.DrawImage(texture.m_Bitmap, new System.Drawing.Rectangle(0, 0, src.Width, src.Height), src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, tint);
            }
        }

        public void Dispose() { }
    }
}
