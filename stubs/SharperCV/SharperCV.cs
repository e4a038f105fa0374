// Stand-in for the SharperCV camera library, with only what the demo calls. There is no camera
// here: each frame is read from the binary PPM file (P6, maxval 255) that the environment
// variable SHARPERCV_CAMERA names. With the variable unset or the file unreadable there is no
// camera, and Size is 0 by 0.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SharperCV
{
    public struct CvSize
    {
        public int width;
        public int height;
    }

    public class CvImage
    {
        private IntPtr pixels;
        private int width;

        internal CvImage(IntPtr pixels, int width)
        {
            this.pixels = pixels;
            this.width = width;
        }

        /// <summary>
        /// Pixels are 3 bytes in blue, green, red order, with the rows packed.
        /// </summary>
        public IntPtr getPixelAddr(int x, int y, int channel)
        {
            return new IntPtr(pixels.ToInt64() + (y * width + x) * 3 + channel);
        }
    }

    public class CvCapture
    {
        private IntPtr buffer = IntPtr.Zero;
        private int bufferSize;
        private CvSize size;

        public CvCapture(int camera, bool threaded)
        {
            ReadFrame();
        }

        public CvSize Size
        {
            get { return size; }
        }

        /// <summary>
        /// Reads the file as it is now. The image stays valid until the next call or Close().
        /// </summary>
        public CvImage QueryFrame()
        {
            return ReadFrame() ? new CvImage(buffer, size.width) : null;
        }

        public void Close()
        {
            Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;
            bufferSize = 0;
        }

        private bool ReadFrame()
        {
            size = new CvSize();
            byte[] file;
            try
            {
                file = File.ReadAllBytes(Environment.GetEnvironmentVariable("SHARPERCV_CAMERA"));
            }
            catch (Exception)
            {
                return false;
            }

            // Header: P6, width, height and maxval, separated by white space, then one white space.
            int position = 0;
            string[] header = new string[4];
            for (int i = 0; i < 4; i++)
            {
                while (position < file.Length && char.IsWhiteSpace((char)file[position]))
                    position++;
                int start = position;
                while (position < file.Length && !char.IsWhiteSpace((char)file[position]))
                    position++;
                header[i] = System.Text.Encoding.ASCII.GetString(file, start, position - start);
            }
            position++;
            int width, height;
            if (header[0] != "P6" || header[3] != "255" || !int.TryParse(header[1], out width)
                || !int.TryParse(header[2], out height) || position + width * height * 3 > file.Length)
                return false;

            if (bufferSize != width * height * 3)
            {
                Close();
                bufferSize = width * height * 3;
                buffer = Marshal.AllocHGlobal(bufferSize);
            }
            byte[] bgr = new byte[bufferSize];
            for (int i = 0; i < bufferSize; i += 3)
            {
                bgr[i] = file[position + i + 2];
                bgr[i + 1] = file[position + i + 1];
                bgr[i + 2] = file[position + i];
            }
            Marshal.Copy(bgr, 0, buffer, bufferSize);
            size.width = width;
            size.height = height;
            return true;
        }
    }
}
