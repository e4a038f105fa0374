/*
 * Opens a GLUT window whose perspective frustum comes from a 320x240 camera model, creates two
 * linear-filtered textures, and uploads a 512x512 PPM logo read through a native wrapper into
 * texppm as the second texture. After that, GLUT drives the callbacks. The idle callback copies a
 * 320x240 window of the logo into a 1024x1024 buffer, uploads it as the camera texture and
 * requests a redraw. The draw callback paints that texture as a background quad at depth -1024,
 * then a triangle, a square, a line and the logo quad. OpenGLMain must run before the callbacks,
 * because they read the GL context, texture IDs and quad bounds it sets up.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Tao.OpenGl; //mesa GL
using Tao.FreeGlut;

namespace OpenGLTest
{
    public class TestTaoOpenGL
    {
        // OpenGL texture buffer size in bytes
        const int textureSize = 4194404;

        // our texture size is 320*240*3
        const int imageSize = (CAM_WIDTH * CAM_HEIGHT * 3); //230400
        const int SCREEN_WIDTH= 800;
        const int SCREEN_HEIGHT = 600;
        const int   CAM_WIDTH = 320;
        const int   CAM_HEIGHT= 240;
        const int DEFAULT_FX = 1100;
        const int DEFAULT_FY = 1100;

        const char mirror_on	= '\x00';

        nint cam_image = Marshal.AllocHGlobal(imageSize);
        /// <summary>
        /// Power-of-two 1024x1024 RGB staging buffer; only its top-left 320x240 corner is filled,
        /// and opengl_draw's texture coordinates select just that corner.
        /// </summary>
        byte[] cam_tex_img = new byte[1024 * 1024 * 3];

        /// <summary>
        /// Passed to read_ppm_wrapped and used for colourSize, so width*height*3 must not exceed
        /// texppm's 512*512*3 bytes.
        /// </summary>
        int width = 512;
        int height = 512;
        int camera_texID;
        /// <summary>
        /// These start as frustum bounds on the near plane at distance 1, then OpenGLMain scales
        /// them by 1024 into the background quad's corners at z = -1024.
        /// </summary>
        double camera_opengl_dRight;
        double camera_opengl_dLeft;
        double camera_opengl_dTop;
        double camera_opengl_dBottom;
        int pgm_texID;

        string textureFile = "ARTag_Logo_CSharp.ppm";
        int colourSize;
        byte[] texppm = new byte[512 * 512 * 3];
        /// <summary>
        /// Returns a pointer to unmanaged pixel data that OpenGLMain copies into texppm with
        /// Marshal.Copy.
        /// </summary>
        [DllImport("ARTagWrapper.dll")]
        public static extern nint read_ppm_wrapped(string file_name, int width, int height);

        [DllImport("ARTagWrapper.dll",CharSet = CharSet.Ansi)]

        public static extern string artag_get_version_wrapped(
            [MarshalAs(UnmanagedType.LPStr), In, Out]
            string str);



        // /////////// Main Function ////////////
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }

        void opengl_tick()
        {
            // i walks row starts in texppm and j walks row starts in cam_tex_img.
            int i = 0;
            int j = 0;
            for (int y = 0; y < CAM_HEIGHT; ++y)
            {
                // Copies the first 320 pixels of each of the logo's first 240 rows, so the source
                // stride is the logo's row of width*3 bytes. The destination stride is 1024*3
                // because cam_tex_img is a 1024x1024 RGB buffer.
                Array.Copy(texppm, i, cam_tex_img, j, CAM_WIDTH * 3);
                // With width 512, i advances 1536 bytes per row and j advances 3072, so the last
                // read starts at 239*1536, inside texppm's 786432 bytes.
                i += width * 3;
                j += 1024 * 3;
            }


            Gl.glBindTexture(Gl.GL_TEXTURE_2D, camera_texID);
            // Re-uploads the whole 1024x1024 buffer on every idle tick, reading each pixel's bytes
            // in BGR order, whereas the logo texture reads the same bytes as RGB.
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, 1024, 1024, 0, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, cam_tex_img);

            // Marks the window for redraw so GLUT calls opengl_draw after each tick.
            Glut.glutPostRedisplay();

        }

        void opengl_draw()
        {

            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            // OpenGLMain leaves the matrix mode at GL_MODELVIEW, so this resets the modelview and
            // the background quad is placed directly in eye coordinates.
            Gl.glLoadIdentity();
            // draw  the camera
            Gl.glDisable(Gl.GL_LIGHTING);

            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, camera_texID);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glColor3f(1, 1, 1);

            // 240/1024 = 0.234 and 320/1024 = 0.3125 limit sampling to the filled corner, and t =
            // 0 at the top vertices puts image row 0 at the top.
            Gl.glTexCoord2f(0, (float)CAM_HEIGHT / 1024);

            Gl.glVertex3f((float)camera_opengl_dLeft,
                (float)camera_opengl_dBottom, -1024.0f);

            Gl.glTexCoord2f(0, 0);
            Gl.glVertex3f((float)camera_opengl_dLeft,
                (float)camera_opengl_dTop, -1024.0f);

            Gl.glTexCoord2f((float)CAM_WIDTH / 1024, 0);
            Gl.glVertex3f((float)camera_opengl_dRight,
                (float)camera_opengl_dTop, -1024.0f);

            Gl.glTexCoord2f((float)CAM_WIDTH / 1024, (float)CAM_HEIGHT / 1024);
            Gl.glVertex3f((float)camera_opengl_dRight,
                (float)camera_opengl_dBottom, -1024.0f);
            Gl.glEnd();

            // Draw a triangle
            Gl.glLoadMatrixf(new float[16] {
                    0.844278f, -0.109951f, 0.524505f, 0.000000f,
                    0.244976f, 0.554910f, -1.689997f, 0.000000f,
                    -0.064337f, 0.950853f, 0.302886f, 0.000000f,
                    -29.162102f, -25.714950f, -504.337860f, 1.000000f});


            // The matrix loaded above is column-major, and its last four values are a translation
            // placing these shapes about 504 units in front of the eye, within the 1..102500 depth
            // range. Texturing is turned off so the vertex colours show.
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glBegin(Gl.GL_TRIANGLES);
            Gl.glColor3f(1, 0, 0);
            Gl.glVertex3f(0, 0, 0);
            Gl.glColor3f(0, 1, 0);
            Gl.glVertex3f(10, 0, 0);
            Gl.glColor3f(0, 0, 1);
            Gl.glVertex3f(10, 0, 10);
            Gl.glEnd();

            // Draw a square
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glColor3f(0, 1, 0);
            Gl.glVertex3f(-5, 25, 0);
            Gl.glVertex3f(-5, 35, 0);
            Gl.glVertex3f(5, 35, 0);
            Gl.glVertex3f(5, 25, 0);
            Gl.glEnd();

            // Draw some lines
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor3f(1, 0, 0);
            Gl.glVertex3f(0, 0, 0);
            Gl.glColor3f(0, 0, 1);
            Gl.glVertex3f(0, 0, 100);
            Gl.glEnd();

            // draw the PGM texture
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            // The logo quad is 100x100 units in the same model space; t = 1 at y = 50 and t = 0 at
            // y = 150, so texture row 0 appears at the top.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, pgm_texID);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glColor3f(1, 1, 1);


            Gl.glTexCoord2f(0, 1);
            Gl.glVertex3f(-50, 50, 0.0f);

            Gl.glTexCoord2f(0, 0);
            Gl.glVertex3f(-50, 150, 0.0f);

            Gl.glTexCoord2f(1, 0);
            Gl.glVertex3f(50, 150, 0.0f);

            Gl.glTexCoord2f(1, 1);
            Gl.glVertex3f(50, 50, 0.0f);

            Gl.glEnd();

            // The window is double-buffered, so nothing drawn becomes visible until the buffers
            // are swapped.
            Glut.glutSwapBuffers();
        }

        void opengl_reshape(int w, int h)
        {
            // The projection is not recomputed here, so a window shaped differently from 800x600
            // stretches the image.
            Gl.glViewport(0, 0, w, h);
        }
        void opengl_mouse_moved(int x, int y)
        {
            int w = Glut.glutGet(Glut.GLUT_WINDOW_WIDTH);
            int h = Glut.glutGet(Glut.GLUT_WINDOW_HEIGHT);

        }

        void opengl_mouse_clicked(int button, int state, int x, int y)
        {

        }

        void opengl_key_down(byte k, int x, int y)
        {
            switch (k)
            {
                case 27://'\x1b': 
                    break; /* ESC */
                case 32: // space
                    break;
                default: break;
            }
        }

        void terminate()
        {
        }

        // Opens up the window for AR and loop until terminate
        public int OpenGLMain()
        {
            // GLUT must be initialised and the window created before any Gl call, because
            // glutCreateWindow creates the GL context those calls need.
            Glut.glutInit();
            Glut.glutInitDisplayMode(Glut.GLUT_RGBA | Glut.GLUT_DOUBLE |
                Glut.GLUT_DEPTH | Glut.GLUT_STENCIL);
            Glut.glutInitWindowSize(SCREEN_WIDTH, SCREEN_HEIGHT);
            Glut.glutInitWindowPosition(100, 100);
            Glut.glutCreateWindow("Tao_OpenGL_only_test");
            Glut.glutSetWindowTitle("Tao OpenGL Only Test");

            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            // Each delegate is created inline and handed to GLUT, which calls these methods from
            // glutMainLoop.
            Glut.glutDisplayFunc(
                new Glut.DisplayCallback(opengl_draw));
            Glut.glutIdleFunc(
                new Glut.IdleCallback(opengl_tick));
            Glut.glutReshapeFunc(
                new Glut.ReshapeCallback(opengl_reshape));
            Glut.glutKeyboardFunc(
                new Glut.KeyboardCallback(opengl_key_down));
            Glut.glutPassiveMotionFunc(
                new Glut.PassiveMotionCallback(opengl_mouse_moved));
            Glut.glutMouseFunc(
                new Glut.MouseCallback(opengl_mouse_clicked));


            /* Use depth buffering for hidden surface elimination. */
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);


            Gl.glShadeModel(Gl.GL_SMOOTH);


            Gl.glEnable(Gl.GL_TEXTURE_2D);


            Gl.glCullFace(Gl.GL_BACK);
            Gl.glFrontFace(Gl.GL_CW);


            /* Setup the projection. */
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            // 320/2 is integer division giving 160, and 160/1100.0 is about 0.14545; likewise
            // 120/1100.0 is about 0.10909 for the top.
            camera_opengl_dRight = CAM_WIDTH / 2 /
                (double)DEFAULT_FX;
            camera_opengl_dLeft = -camera_opengl_dRight;
            camera_opengl_dTop = CAM_HEIGHT / 2 /
                (double)DEFAULT_FY;
            camera_opengl_dBottom = -camera_opengl_dTop;

            Gl.glFrustum(camera_opengl_dLeft, camera_opengl_dRight,
                camera_opengl_dBottom, camera_opengl_dTop, 1.0f, 102500.0f);

            // At distance d a frustum with near plane 1 spans d times the near-plane bounds.
            // Scaling by 1024 (about 148.95 by 111.71 half-extents) makes a quad at z = -1024
            // exactly fill the view.
            camera_opengl_dLeft *= 1024.0f;
            camera_opengl_dRight *= 1024.0f;
            camera_opengl_dBottom *= 1024.0f;
            camera_opengl_dTop *= 1024.0f;


            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();


            byte[] bytes = new byte[textureSize];

            // The one-element array is reused for both glGenTextures calls, so each ID is copied
            // out before the next call overwrites it.
            int[] texName = new int[1];
            Gl.glGenTextures(1, texName);//cam
            camera_texID = texName[0];

            // The texture must be bound first, because glTexParameteri applies to the currently
            // bound texture. A GL_LINEAR minification filter lets a texture with a single mip
            // level be complete.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, camera_texID);



            Gl.glTexParameteri(Gl.GL_TEXTURE_2D,
                Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D,
                Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);


            /* Make PGM texture object */
            Gl.glGenTextures(1, texName);
            pgm_texID = texName[0];
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, pgm_texID);


            Gl.glTexParameteri(Gl.GL_TEXTURE_2D,
                Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D,
                Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);

            String version = artag_get_version_wrapped("");
            MessageBox.Show("ARTag version: " + version);
            // The file name is resolved relative to the process's working directory.
            nint logoPixels = read_ppm_wrapped(textureFile, this.width, this.height);

            // 512*512*3 = 786432 bytes, exactly the size of texppm.
            colourSize = width * height * 3;

            Marshal.Copy(logoPixels, texppm, 0, colourSize);/* Load the PPM image file */
            // pgm_texID is still bound from above, so the logo goes into that texture object.
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, width, height, 0,
                Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, texppm);


            // glGetError returns one recorded error flag and clears it, so this checks for any
            // error recorded since the context was created, not just one from the upload.
            int glError = Gl.glGetError();
            if (glError != Gl.GL_NO_ERROR)
            {
                string errorText = Glu.gluErrorString(glError);
                MessageBox.Show("Error Text: "+errorText,
                    "OpenGL Gl_Tick Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            Glut.glutShowWindow();

            // glutMainLoop blocks and dispatches the registered callbacks; the return statement is
            // reached only if the loop returns.
            Glut.glutMainLoop();

            return 0;
        }




    }
}
