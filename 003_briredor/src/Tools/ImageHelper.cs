/*
 * Computes the size and offset that fit an image into a target box, either wholly inside it
 * (FitSize) or covering it with the excess cropped (FitSizeOutSide). GetFitBitmap renders a bitmap
 * that way, passing the fitted size to the integer PointXy to centre it on a dsw x dsh canvas. The
 * other methods convert images between GDI+ Bitmap and WPF BitmapSource/BitmapImage, load files
 * into memory-cached BitmapImages with an optional decode size and EXIF rotation, and produce
 * thumbnails. Except for the two Bitmap/BitmapSource converters, failures are reported through
 * ErrorHelper.ErrorPutting and turned into a null return, so callers must check for null.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Interop;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;

namespace briredor.Tools
{
    public static class ImageHelper
    {

        #region 图片处理
        /// <summary>
        /// 图片适应点计算
        /// 
        /// </summary>
        /// <param name="picsize">缩放后的图片尺寸</param>
        /// <param name="w">目标区域宽</param>
        /// <param name="h">目标区域高</param>
        /// <returns></returns>
       public static PointF PointXy(ImageStruct.FitSizeTableDouble picsize, double w, double h)
        {
            // Returns the top-left offset that centres a Dfitw x Dfith box in a w x h area. Every
            // branch reduces to (w - Dfitw) / 2 and (h - Dfith) / 2, so equal sizes give 0, and a
            // box larger than the area gets a negative offset that pushes its overflow off both
            // sides equally.
            PointF newp = new PointF();
            newp.X = (float)((w > picsize.Dfitw) ? (w - picsize.Dfitw) / 2 : ((w < picsize.Dfitw) ? (w - picsize.Dfitw) / 2 : 0));
            newp.Y = (float)((h > picsize.Dfith) ? (h - picsize.Dfith) / 2 : ((h < picsize.Dfith) ? (h - picsize.Dfith) / 2 : 0));
            return newp;
        }

        /// <summary>
        /// 图片适应尺寸计算
        /// 
        /// </summary>
        /// <param name="srw">源图宽度</param>
        /// <param name="srh">源图高度</param>
        /// <param name="dsw">目标宽</param>
        /// <param name="dsh">目标高</param>
        /// <returns></returns>
       public static ImageStruct.FitSizeTable FitSize(long srw, long srh, long dsw, long dsh)
        {
            // s and ss are the height-to-width ratios of source and target. A relatively taller
            // source (s > ss) is limited by the target height and a relatively wider one by the
            // target width, so the fitted box lies wholly inside the target. Example: a 400x200
            // source into 100x100 gives s 0.5 < ss 1, so Fitw 100 and Fith round(0.5 * 100) = 50.
            float s = ((float)srh / (float)srw);
            float ss = (float)dsh / (float)dsw;
            ImageStruct.FitSizeTable newp = new ImageStruct.FitSizeTable();
            if (s > ss)
            {
                newp.Fith = dsh;
                newp.Fitw = (long)Math.Round((float)srw / (float)srh * dsh, MidpointRounding.AwayFromZero);
            }
            else if (s < ss)
            {
                newp.Fitw = dsw;
                newp.Fith = (long)Math.Round((((float)srh / (float)srw) * (dsw)), MidpointRounding.AwayFromZero);
            }
            else
            {
                newp.Fith = dsh;
                newp.Fitw = dsw;
            }
            // Fitsize is the scale factor: fitted height over source height, rounded to five
            // places. For the 400x200 example it is 50 / 200 = 0.25, and GetFitBitmap multiplies
            // both source dimensions by it.
            newp.Fitsize = (float)Math.Round((float)newp.Fith / (float)srh, 5, MidpointRounding.AwayFromZero);
            return newp;
        }

        /// <summary>
        /// bitmap图片转bitmapsource.
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapSource BitmapToBitmapImage(Bitmap bmp)
        {
            // The using block disposes the caller's Bitmap, so the argument cannot be used after
            // this call.
            using (bmp)
            {
                // GetHbitmap allocates a GDI bitmap that the caller owns; it is handed to
                // WinApiHepler.DeleteObject once the BitmapSource has been created from it.
                IntPtr hbmp = bmp.GetHbitmap();
                var retval = Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                WinApiHepler.DeleteObject(hbmp);
                return retval;
            }
        }

        /// <summary>
        /// BitmapImage转为bitmap对象
        /// </summary>
        /// <param name="bi">BitmapImage图片</param>
        /// <returns></returns>
        public static Bitmap BitmapImageToBitmap(BitmapImage bi)
        {
            // The image is encoded as BMP into memory and then read back through GDI+.
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bi));
                enc.Save(outStream);
                // A GDI+ Bitmap read from a stream needs that stream for its whole lifetime.
                // Copying it into a second Bitmap gives a result that stays usable after the using
                // block disposes outStream.
                return new Bitmap(new Bitmap(outStream));
            }
        }

        /// <summary>
        /// 图片等比拉伸
        /// </summary>
        /// <param name="bmp">图片bitmap</param>
        /// <param name="dsw">目标宽</param>
        /// <param name="dsh">目标高</param>
        /// <param name="outsize">外切模式</param>
        /// <returns></returns>
        public static Bitmap GetFitBitmap(Bitmap bmp, int dsw, int dsh, bool outsize)
        {
            try
            {
                // Drawing works on a clone, which is disposed at the end, so the caller's bitmap
                // is left unchanged and stays owned by the caller.
                Bitmap bmpT = (Bitmap)bmp.Clone();
                System.Drawing.Point newp = new System.Drawing.Point();
                ImageStruct.FitSizeTable fitsize;
                // outsize false fits the whole image inside dsw x dsh and leaves margins. True
                // covers the area, and the negative offsets from PointXy crop the overflow.
                // Example: a 400x200 source into 100x100 is drawn 100x50 at (0, 25) when fitting,
                // or 200x100 at (-50, 0) when covering.
                if (!outsize)
                {
                    fitsize = FitSize(bmpT.Width, bmpT.Height, dsw, dsh);
                    newp = PointXy(fitsize, dsw, dsh);
                }
                else
                {
                    fitsize = FitSizeOutSide(bmpT.Width, bmpT.Height, dsw, dsh);
                    newp = PointXy(fitsize, dsw, dsh);
                }
                // The canvas always has the full target size, whatever the fitted size. Pixels
                // that the drawn image does not reach keep the new bitmap's initial value.
                Bitmap fitBitmap = new Bitmap(dsw, dsh);
                // Only the DPI metadata changes here; the pixel size stays dsw x dsh.
                fitBitmap.SetResolution(300f, 300f);
                Graphics g = Graphics.FromImage(fitBitmap);
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.High;
                // The drawn size is the source size times Fitsize, rounded to even, so it can
                // differ by a pixel from Fitw and Fith, which were rounded separately.
                g.DrawImage(bmpT, newp.X, newp.Y, Convert.ToInt32(Math.Round(bmpT.Width * fitsize.Fitsize, MidpointRounding.ToEven)), Convert.ToInt32(Math.Round(bmpT.Height * fitsize.Fitsize, MidpointRounding.ToEven)));
                g.Dispose();
                bmpT.Dispose();
                return fitBitmap;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, ex.TargetSite?.Name, GlobalErrorType.warning, true);
                return null;
            }
        }


        /// <summary>
        /// 原图片加载（返回BitmapImage）本地文件系统
        /// </summary>
        /// <param name="path">图片全路径</param>
        /// <param name="w">宽</param>
        /// <param name="h">高</param>
        /// <param name="bitcreateoption">BitmapCreateOptions</param>
        /// <returns></returns>
        public static BitmapImage LoadBitmapImage(string path, int w, int h, BitmapCreateOptions bitcreateoption = BitmapCreateOptions.IgnoreColorProfile)
        {
            try
            {
                // FileShare.ReadWrite lets the file be opened even while another process has it
                // open for writing.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // A non-positive w or h leaves that decode dimension unset. With only one of
                    // them set, WPF scales the other to keep the aspect ratio; with neither set,
                    // the image decodes at full size.
                    if (w > 0)
                        bitmapImage.DecodePixelWidth = w;
                    if (h > 0)
                        bitmapImage.DecodePixelHeight = h;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad; // 立即加载图像数据到内存
                    //[冷知识] Default模式下，图片源被锁定文件，OnLoad不会锁定文件
                    bitmapImage.CreateOptions = bitcreateoption;
                    // OnLoad makes EndInit read the whole stream during the call, which is
                    // required because the using block closes fs as soon as the method returns.
                    bitmapImage.StreamSource = fs;
                    bitmapImage.EndInit();
                    return bitmapImage;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, MethodBase.GetCurrentMethod().Name, GlobalErrorType.warning, true);
                return null;
            }
            finally
            {
                // Runs after every call, on success and failure alike.
                MemoryHepler.FlushMemory();//清空内存
            }
        }
        /// <summary>
        /// 原图片加载（返回BitmapImage）AF专用
        /// </summary>
        /// <param name="path">图片全路径</param>
        /// <param name="w">宽</param>
        /// <param name="h">高</param>
        /// <param name="isrotation">是否自动旋转（exif信息）</param>
        /// <returns></returns>
        public static BitmapImage LoadBitmapImage(string path, int w, int h, bool isrotation = false)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The whole file is copied into a byte array first. Decoding later uses a
                    // MemoryStream over these bytes, so the file is released when the using block
                    // ends.
                    byte[] imagebyte = new byte[fs.Length];
                    fs.Read(imagebyte, 0, imagebyte.Length);
                    // The read left the stream at its end; the format check reads from the start.
                    fs.Seek(0, SeekOrigin.Begin);
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    if (w > 0)
                        bitmapImage.DecodePixelWidth = w;
                    if (h > 0)
                        bitmapImage.DecodePixelHeight = h;
                    ExifReader r = null;
                    // Orientation is read only for JPEGs and only when isrotation is true; the &&
                    // keeps Image.FromStream from running otherwise.
                    if (isrotation && System.Drawing.Image.FromStream(fs).RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
                    {
                        try
                        {//分辨<算法:头文件中"orientation"+图片方向>
                            // Image.FromStream has moved the stream position, so the stream is
                            // rewound again before ExifReader reads it.
                            fs.Seek(0, SeekOrigin.Begin);
                            r = new ExifReader(fs);
                            object v;
                            r.GetTagValue(ExifTags.Orientation, out v);
                            // Orientation 6 maps to a 90 degree rotation and 8 to 270 degrees. Any
                            // other value, including null from a missing tag, leaves the image
                            // unrotated.
                            switch (v?.ToString())
                            {
                                case "6":
                                    bitmapImage.Rotation = Rotation.Rotate90;
                                    break;
                                case "8":
                                    bitmapImage.Rotation = Rotation.Rotate270;
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A JPEG without EXIF data throws with this message, which is treated
                            // as normal and not reported. Other EXIF errors are reported, and in
                            // both cases loading continues without rotation.
                            if (ex.Message != "Unable to locate EXIF content")
                                ErrorHelper.ErrorPutting(ex, MethodBase.GetCurrentMethod().Name, GlobalErrorType.warning, true);
                        }

                    }
                    // Unlike the other overload, this one always uses fixed create options.
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    //[冷知识] Default模式下，图片源被锁定文件，OnLoad不会锁定文件
                    bitmapImage.StreamSource = new MemoryStream(imagebyte);
                    bitmapImage.EndInit();
                    if (r != null)
                        r.Dispose();
                    return bitmapImage;
                }
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, MethodBase.GetCurrentMethod().Name, GlobalErrorType.warning, true);
                return null;
            }
            finally
            {
                MemoryHepler.FlushMemory();//清空内存
            }
        }

        /// <summary>
        /// BitmapSource图片转BitmapImage
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static BitmapImage BitmapSourceToBitmapImage(BitmapSource source, int width = 200, int height = 200)
        {
            try
            {
                // The source is re-encoded as JPEG, so any transparency is lost, and then decoded
                // at width x height. Setting both decode sizes scales to exactly that size and
                // ignores the aspect ratio, for example 200x200 by default.
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                MemoryStream memoryStream = new MemoryStream();
                BitmapImage bi = new BitmapImage();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(memoryStream);
                // Save leaves the stream at its end, so it must be rewound before the BitmapImage
                // reads it.
                memoryStream.Position = 0;
                bi.BeginInit();
                bi.DecodePixelWidth = width;
                bi.DecodePixelHeight = height;
                // memoryStream is not disposed here; it remains the BitmapImage's StreamSource.
                bi.StreamSource = memoryStream;
                bi.EndInit();
                return bi;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, MethodBase.GetCurrentMethod().Name, GlobalErrorType.warning, true);
                return null;
            }
        }
        /// <summary>
        /// 获取图片缩略图返回BitmapSource
        /// </summary>
        /// <param name="file">图片文件</param>
        /// <returns></returns>
        public static BitmapSource GetThumBitmapSource(string file)
        {
            FileStream fs = null;
            try
            {
                // Because of FileAccess.ReadWrite, a file that cannot be opened for writing fails
                // here and the method returns null.
                fs = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                byte[] imagebyte = new byte[fs.Length];
                fs.Read(imagebyte, 0, imagebyte.Length);
                // DelayCreation avoids decoding full frames up front; only the embedded thumbnail
                // of the first frame is requested.
                BitmapDecoder decoder = BitmapDecoder.Create(new MemoryStream(imagebyte), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                // fs is disposed as soon as the bytes are read. The Close in finally covers the
                // path where reading throws first.
                fs.Dispose();
                BitmapSource bitmap = decoder.Frames[0].Thumbnail;
                // A file with no embedded thumbnail gives null. In that case GDI+ scales the whole
                // image to 200x200, ignoring its aspect ratio.
                if (bitmap == null)
                {
                    System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(System.Drawing.Image.FromStream(new MemoryStream(imagebyte)), 200, 200);
                    IntPtr hbmp = bmp.GetHbitmap();
                    bitmap = Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    WinApiHepler.DeleteObject(hbmp);
                    bitmap.Freeze();// 冻结对象防止外部改动(释放资源)
                    bmp.Dispose();
                }
                return bitmap;
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, MethodBase.GetCurrentMethod().Name, GlobalErrorType.warning, true);
                return null;
            }
            finally
            {
                if (fs != null)
                    fs.Close();//关闭资源防止频繁访问
            }
        }

        /// <summary>
        /// 图片适应尺寸计算(外切模式)
        /// 
        /// </summary>
        /// <param name="srw">源图宽度</param>
        /// <param name="srh">源图高度</param>
        /// <param name="dsw">目标宽</param>
        /// <param name="dsh">目标高</param>
        /// <returns></returns>
        public static ImageStruct.FitSizeTable FitSizeOutSide(long srw, long srh, long dsw, long dsh)
        {
            // Mirrors FitSize with the comparisons swapped, so the fitted box covers the whole
            // target and overflows on one axis. Example: 400x200 into 100x100 gives s 0.5 < ss 1,
            // so Fith 100, Fitw round(2 * 100) = 200 and Fitsize 100 / 200 = 0.5. Math.Round here
            // rounds halves to even, unlike in FitSize.
            float s = ((float)srh / (float)srw);
            float ss = (float)dsh / (float)dsw;
            ImageStruct.FitSizeTable newp = new ImageStruct.FitSizeTable();
            if (s < ss)
            {
                newp.Fith = dsh;
                newp.Fitw = ((long)Math.Round((float)srw / (float)srh * dsh));

            }
            else if (s > ss)
            {
                newp.Fitw = dsw;
                newp.Fith = ((long)Math.Round(((float)srh / (float)srw) * (dsw)));

            }
            else
            {
                newp.Fith = dsh;
                newp.Fitw = dsw;
            }
            newp.Fitsize = (float)Math.Round((float)newp.Fith / (float)srh, 5);
            return newp;
        }
        /// <summary>
        /// 图片适应点计算(bitmap)
        /// 
        /// </summary>
        /// <param name="picsize">缩放后的图片尺寸</param>
        /// <param name="w">目标区域宽</param>
        /// <param name="h">目标区域高</param>
        /// <returns></returns>
        public static System.Drawing.Point PointXy(ImageStruct.FitSizeTable picsize, int w, int h)
        {
            // Integer overload used by GetFitBitmap. (w - Fitw) / 2 is long division truncating
            // toward zero: for w 100, Fitw 51 gives 24 and Fitw 201 gives -50.
            System.Drawing.Point newp = new System.Drawing.Point();
            newp.X = w > picsize.Fitw ? Convert.ToInt32((w - picsize.Fitw) / 2) : (w < picsize.Fitw ? Convert.ToInt32((w - picsize.Fitw) / 2) : 0);
            newp.Y = h > picsize.Fith ? Convert.ToInt32((h - picsize.Fith) / 2) : (h < picsize.Fith ? Convert.ToInt32((h - picsize.Fith) / 2) : 0);
            return newp;
        }

        public class ImageStruct
        {
            /// <summary>
            /// Fitw and Fith are the fitted size in pixels and Fitsize is the source-to-fitted
            /// scale factor. FitSizeTableDouble carries the same values as doubles for the PointF
            /// overload of PointXy.
            /// </summary>
            public struct FitSizeTable
            {
                public long Fitw;
                public long Fith;
                public float Fitsize;
            }
            public struct FitSizeTableDouble
            {
                public double Dfitw;
                public double Dfith;
                public double Dfitsize;
            }
            public struct AdaptationSize
            {
                public FitSizeTableDouble Size;
                public PointF Point;
            }
        }
        #endregion
    }
}
