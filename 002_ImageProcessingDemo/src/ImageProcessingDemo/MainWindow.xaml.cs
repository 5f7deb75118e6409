/*
 * Loads a TIFF, turns it into a 0/1 mask by comparing each pixel with a percentage of the image
 * maximum, and shows the mask as a black-and-white bitmap in image1, which the user can zoom with
 * the wheel and pan by dragging. LoadImage fills ch1, width and height, and the refresh button
 * reads them, so an image must be loaded before refreshing. Each refresh builds a fresh
 * BinaryMorphology from ch1 and applies the operation picked by the radio buttons. ch1 is never
 * overwritten by a result, so operations do not accumulate.
 */
using Algorithms.ImageProcessing;
using Microsoft.Win32;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ImageProcessingDemo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Values are set by the radio button handlers; the field starts as erode (0) until one is
        /// checked.
        /// </summary>
        private enum Operation
        {
            erode = 0,
            dilate = 1,
            perimeter = 2,
            minority = 3,
            majority = 4
        }
        /// <summary>
        /// Drag start point relative to border1; border coordinates are used because image1 itself
        /// moves while dragging.
        /// </summary>
        private Point Start;
        /// <summary>
        /// Translation the image had when the drag began; each move adds the drag offset to it
        /// rather than to the current translation.
        /// </summary>
        private Point Origin;

        /// <summary>
        /// Thresholded mask with one entry per pixel in row-major order, each 0 or 1.
        /// </summary>
        private ushort[] ch1;
        private int width;
        int height;

        Operation operation;

        public MainWindow()
        {
            InitializeComponent();

            // The wheel and drag handlers rely on this group holding one ScaleTransform and one
            // TranslateTransform.
            TransformGroup group = new TransformGroup();
            ScaleTransform scale = new ScaleTransform();
            group.Children.Add(scale);
            TranslateTransform transform = new TranslateTransform();
            group.Children.Add(transform);
            image1.RenderTransform = group;
            image1.RenderTransformOrigin = new Point(0.5, 0.5);
            image1.ClipToBounds = true;
        }

        private void image1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScaleTransform scale = (ScaleTransform)((TransformGroup)image1.RenderTransform)
                .Children.First(t => t is ScaleTransform);
            TranslateTransform transform = (TranslateTransform)((TransformGroup)image1.RenderTransform)
                .Children.First(t => t is TranslateTransform);

            Point mousePos = e.GetPosition(image1);
            // Mouse position as a fraction of the image size, e.g. (0.25, 0.5) on the left quarter
            // of the middle row.
            Point newOrigin = new Point(mousePos.X / image1.ActualWidth, mousePos.Y / image1.ActualHeight);
            // Moving the transform origin shifts a scaled image, so the translation is adjusted by
            // half the size times the scale times the origin change. This keeps the view from
            // jumping when the zoom point moves.
            transform.X += .5 * image1.ActualWidth * scale.ScaleX * (newOrigin.X - image1.RenderTransformOrigin.X);
            transform.Y += .5 * image1.ActualHeight * scale.ScaleY * (newOrigin.Y - image1.RenderTransformOrigin.Y);
            image1.RenderTransformOrigin = newOrigin;

            double newScale = e.Delta > 0 ? .2 : -.2;
            // Zoom changes in steps of 0.2 and is refused once it would fall to 0.1 or below. From
            // 1.0, zooming out gives 0.8, 0.6, 0.4, 0.2 and then stops.
            if (scale.ScaleY + newScale > .1 && scale.ScaleX + newScale > .1)
            {
                scale.ScaleX += newScale;
                scale.ScaleY += newScale;
            }
        }

        private void image1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps MouseMove events arriving while the pointer is outside the image,
            // until the button is released.
            image1.CaptureMouse();
            TranslateTransform transform = (TranslateTransform)((TransformGroup)image1.RenderTransform)
                .Children.First(t => t is TranslateTransform);
            Start = e.GetPosition(border1);
            Origin = new Point(transform.X, transform.Y);
        }

        private void image1_MouseMove(object sender, MouseEventArgs e)
        {
            if (image1.IsMouseCaptured)
            {
                TranslateTransform transform = (TranslateTransform)((TransformGroup)image1.RenderTransform)
                    .Children.First(t => t is TranslateTransform);
                Vector vector = e.GetPosition(border1) - Start;
                transform.X = Origin.X + vector.X;
                transform.Y = Origin.Y + vector.Y;
            }
        }

        private void image1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            image1.ReleaseMouseCapture();
        }

        private void buttonLoadChannel1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "tif files|*.tif";

            if (dlg.ShowDialog().Value)
            {
                textBoxChannel1File.Text = dlg.FileName;
            }
        }

        private void buttonLoadImages_Click(object sender, RoutedEventArgs e)
        {
            LoadImage();
        }

        private void LoadImage()
        {
            using(System.IO.FileStream stream = new System.IO.FileStream(textBoxChannel1File.Text, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                TiffBitmapDecoder decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                BitmapFrame frame = decoder.Frames[0];
                PixelFormat format = frame.Format;

                // Each pixel starts at 0, so formats other than the three handled below give an
                // all-black mask.
                ch1 = new ushort[frame.PixelWidth * frame.PixelHeight];
                width = frame.PixelWidth;
                height = ch1.Length / width;

                if (format == PixelFormats.Gray16)
                {
                    // Gray16 has a stride of 2 bytes per pixel. A pixel becomes 1 only when it is
                    // above threshold% of the image maximum; at 50 with a maximum of 1000, values
                    // of 501 and up become 1.
                    frame.CopyPixels(ch1, 2 * frame.PixelWidth, 0);
                    ushort maxValue = ch1.Max();

                    for (int i = 0; i < ch1.Length; i++)
                    {
                        ch1[i] = ch1[i] > scrollBarThreshold.Value / 100.0 * maxValue ? (ushort)1 : (ushort)0;
                    }
                }
                else if (format == PixelFormats.Gray8)
                {
                    byte[] data = new byte[ch1.Length];
                    frame.CopyPixels(data, frame.PixelWidth, 0);
                    // Both the maximum and each pixel are shifted left by 8, so the Gray8
                    // comparison uses the same scale as the Gray16 case. Pixels at or below the
                    // threshold stay 0 from the array's initial zeros.
                    ushort maxValue = (ushort)(data.Max() << 8);

                    for (int i = 0; i < ch1.Length; i++)
                    {
                        ushort value = (ushort)(data[i] << 8);
                        if (value > scrollBarThreshold.Value / 100.0 * maxValue)
                        {
                            ch1[i] = 1;
                        }
                    }
                }
                else if (format == PixelFormats.Bgra32)
                {
                    uint[] data = new uint[ch1.Length];
                    // Each Bgra32 pixel is copied as one packed uint with a 4-byte stride. Only
                    // its lowest byte is compared with the threshold.
                    frame.CopyPixels(data, frame.PixelWidth * 4, 0);
                    ushort maxValue = (ushort)data.Select(p => p & 255).Max();

                    for (int i = 0; i < ch1.Length; i++)
                    {
                        ch1[i] = (data[i] & 255) > scrollBarThreshold.Value / 100.0 * maxValue ? (ushort)1 : (ushort)0;
                    }
                }

                image1.Source = GetBitmap(ch1, 100, width);
            }
        }

        private BitmapSource GetBitmap(ushort[] chData, double alpha, int width)
        {
            // Each 0/1 entry is multiplied by 255 and written to all three bytes, giving a black
            // or white Rgb24 pixel with a stride of 3 bytes per pixel.
            int height = chData.Length / width;
            byte[] data = new byte[3 * (width * height)];

            for (int i = 0; i < chData.Length; i++)
            {
                data[3 * i] = (byte)(255 * chData[i]);
                data[3 * i + 1] = (byte)(255 * chData[i]);
                data[3 * i + 2] = (byte)(255 * chData[i]);
            }

            return BitmapSource.Create(width, height, 96, 96, PixelFormats.Rgb24, null, data, width * 3);
        }

        private void buttonRefreshAlgo_Click(object sender, RoutedEventArgs e)
        {
            // The mask is rebuilt from ch1 on every click, so each operation always starts from
            // the loaded threshold image.
            bool[] original = ch1.Select(p => System.Convert.ToBoolean(p)).ToArray();
            BinaryMorphology bm = new BinaryMorphology(original, width, 1);

            ushort[] result = null;

            switch(operation)
            {
                case Operation.erode:
                    {
                        bm.ErodeDisk1();
                        result = bm.GetBoolArray().Select(p => System.Convert.ToUInt16(p)).ToArray();
                    }
                    break;
                case Operation.dilate:
                    {
                        bm.DilateDisk1();
                        result = bm.GetBoolArray().Select(p => System.Convert.ToUInt16(p)).ToArray();
                    }
                    break;
                case Operation.perimeter:
                    {
                        result = bm.GetPerimeterImage().Select(p => System.Convert.ToUInt16(p)).ToArray();
                    }
                    break;
                case Operation.minority:
                    {
                        // Minority and majority both read their count from textBoxMinority;
                        // int.Parse throws if it does not hold an integer.
                        bm.Erode(int.Parse(textBoxMinority.Text));
                        result = bm.GetBoolArray().Select(p => System.Convert.ToUInt16(p)).ToArray();
                    }
                    break;
                case Operation.majority:
                    {
                        bm.Dilate(int.Parse(textBoxMinority.Text));
                        result = bm.GetBoolArray().Select(p => System.Convert.ToUInt16(p)).ToArray();
                    }
                    break;
            }

            // Only the display changes; ch1 and the threshold mask stay as loaded.
            image1.Source = GetBitmap(result, 100, width);
        }

        private void radioButtonDilate_Checked(object sender, RoutedEventArgs e)
        {
            operation = Operation.dilate;
        }

        private void radioButtonErode_Checked(object sender, RoutedEventArgs e)
        {
            operation= Operation.erode;
        }

        private void radioButtonPerimeter_Checked(object sender, RoutedEventArgs e)
        {
            operation = Operation.perimeter;
        }

        private void radioButtonMinority_Checked(object sender, RoutedEventArgs e)
        {
            operation = Operation.minority;
        }

        private void radioButtonMajority_Checked(object sender, RoutedEventArgs e)
        {
            operation = Operation.majority;
        }
    }
}
