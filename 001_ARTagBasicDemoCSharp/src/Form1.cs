/*
 * Runs a marker-tracking augmented reality demo from a small form whose button calls main_ported.
 * main_ported opens a SharperCV camera, creates a GLUT window, starts the ARTag wrapper DLL for
 * 320x240 frames with three bytes per pixel, loads a marker array file, associates the array named
 * base0, and then enters the GLUT loop. The idle callback opengl_tick grabs a frame, passes its
 * pixel pointer to the wrapper for detection, and copies the frame's rows into a 1024-wide
 * texture. The display callback opengl_draw paints that texture as the background. When the array
 * was found, it also draws test shapes and a logo in the marker's pose. The callbacks rely on the
 * camera, texture ids, object id and frustum extents that main_ported sets, so setup must finish
 * before the loop starts.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
// OpenCV porting
using System.Drawing;
using Tao.OpenGl;
using Tao.FreeGlut;
using SharperCV;


namespace ARTagBasicDemo_CSharp
{
    /// <summary>
    /// Holds the start button and all the state the GLUT callbacks share; the rendering itself
    /// happens in a separate GLUT window, not on this form.
    /// </summary>
    public class Form1 : Form
    {
        #region Class variables

        /// <summary>
        /// Camera index passed to the CvCapture constructor in main_ported.
        /// </summary>
        const int CAM_NUM = -1;
        /// <summary>
        /// cam_width and cam_height set the frame layout that other values derive from: imageSize,
        /// the ARTag init size, the principal point (160, 120) and the frustum extents.
        /// </summary>
        public static int cam_width = 320; // camera pixel width
        public static int cam_height = 240; // camera pixel height

        /// <summary>
        /// Marker array definition loaded by load_array_file_wrapped; main_ported stops with an
        /// error if loading returns -1.
        /// </summary>
        const String ARRAY_FILENAME = "panel_set.cf";

        /// <summary>
        /// Initial GLUT window size in pixels; later resizes only change the viewport, through
        /// opengl_reshape.
        /// </summary>
        private const int SCREEN_WIDTH = 800;
        private const int SCREEN_HEIGHT = 600;

        /// <summary>
        /// Focal lengths in pixels given to ARTag. The frustum in main_ported matches them, because
        /// 2200 = 2 * 1100, so the half-width at the near plane is (320 / 2) / 1100 ≈ 0.1455.
        /// </summary>
        private const int DEFAULT_FX = 1100;
        private const int DEFAULT_FY = 1100;

        /// <summary>
        /// Size of the backing array for the 1024x1024 camera texture; glTexImage2D with GL_RGB
        /// reads 1024 * 1024 * 3 = 3145728 bytes of it, which fits.
        /// </summary>
        private static int textureSize = 4194304; // 1024 * 1024 * 4
        /// <summary>
        /// Byte length of one tightly packed camera frame; the copy in opengl_tick assumes each
        /// frame holds at least this many bytes from pixel (0, 0).
        /// </summary>
        private static int imageSize = cam_width * cam_height * 3; // 8 bit 320 * 240 * 3 (RGB planes) 230400

        /// <summary>
        /// opengl_tick replaces this each tick with the address of pixel (0, 0) inside the frame
        /// SharperCV returned.
        /// </summary>
        IntPtr cam_image = Marshal.AllocHGlobal(imageSize); // Unmanaged image of cam
        /// <summary>
        /// Rows are written at a stride of 1024 * 3 bytes, so each camera row starts a texture row.
        /// </summary>
        byte[] cam_tex_img = new byte[textureSize];         // Current image from SharperCV (4MB)

        private Button button1;

        char rgb_greybar = (char)1;             // use grayscale images for corner finding = 1, color=0

        /// <summary>
        /// Stays null if the CvCapture constructor throws, which is why button1_Click checks it
        /// before calling Close.
        /// </summary>
        CvCapture Camera;

        /// <summary>
        /// Id returned by artag_associate_array_wrapped for base0; opengl_draw uses it to ask
        /// whether the array was found and to set its pose.
        /// </summary>
        int artag_object_id;
        /// <summary>
        /// pgm_texID names the 512x512 logo texture, and camera_texID names the live frame texture;
        /// both come from glGenTextures in main_ported.
        /// </summary>
        int pgm_texID;
        int camera_texID;

        /// <summary>
        /// Logo pixels returned by ReadPpmFileToArray and uploaded once in main_ported.
        /// </summary>
        byte[] texpgm;

        /// <summary>
        /// These first hold the frustum's half-extents at the near plane. main_ported then
        /// multiplies them by 1024, turning them into the corners of the background quad drawn at z
        /// = -1024, where the frustum is exactly that wide.
        /// </summary>
        double camera_opengl_dRight;
        double camera_opengl_dLeft;
        double camera_opengl_dTop;
        double camera_opengl_dBottom;

        #region DLL Imports

        /// <summary>
        /// Entry points of the native wrapper. char values carry 0/1 flags: init_artag_wrapped
        /// returning 1 is treated as failure, and artag_is_object_found_wrapped returning 1 as
        /// found.
        /// </summary>
        [DllImport("ARTagWrapper.dll")]
        public static extern int fnARTagWrapper();

        [DllImport("ARTagWrapper.dll")]
        public static extern char init_artag_wrapped(int width, int height, int bpp);

        [DllImport("ARTagWrapper.dll")]
        public static extern void close_artag_wrapped();

        [DllImport("ARTagWrapper.dll")]
        public static extern Int32 load_array_file_wrapped(String filename);

        [DllImport("ARTagWrapper.dll")]
        public static extern int artag_associate_array_wrapped(String frame_name);

        [DllImport("ARTagWrapper.dll")]
        public static extern int artag_associate_marker_wrapped(int artag_id);

        /// <summary>
        /// Takes the raw frame pointer and the grayscale flag; results are then read per object
        /// through artag_is_object_found_wrapped and artag_set_object_opengl_matrix_wrapped.
        /// </summary>
        [DllImport("ARTagWrapper.dll")]
        public static extern int artag_find_objects_wrapped([In, Out]IntPtr rgb_cam_image, char rgb_greybar);
        
        [DllImport("ARTagWrapper.dll")]
        public static extern char artag_is_object_found_wrapped(int artag_object_num);

        [DllImport("ARTagWrapper.dll")]
        public static extern void artag_set_object_opengl_matrix_wrapped(int object_num, char mirror_on);

        [DllImport("ARTagWrapper.dll")]
        public static extern void artag_set_camera_params_wrapped(double camera_fx,double camera_fy,double camera_cx,double camera_cy);

        [DllImport("ARTagWrapper.dll")]
        public static extern int artag_create_marker_wrapped(int artag_id, int scale, [In,Out]ref IntPtr image);

        [DllImport("ARTagWrapper.dll")]
        public static extern void artag_set_output_image_mode_wrapped();

        [DllImport("ARTagWrapper.dll")]
        public static extern void artag_clear_output_image_mode_wrapped();

        [DllImport("ARTagWrapper.dll")]
        public static extern void write_pgm_wrapped(String file_name, String comment, [In]IntPtr image, int width, int height);

        [DllImport("ARTagWrapper.dll")]
        public static extern void write_ppm_wrapped(String file_name, String comment, [In]IntPtr image, int width, int height);

        [DllImport("ARTagWrapper.dll")]
        public static extern IntPtr read_ppm_wrapped(String file_name, ref int width, ref int height);
        #endregion
        #endregion
        #region Constructors, Desctructors, and Dispose

        /// <summary>
        /// Builds only the form controls; the camera, GL and ARTag are not touched until the button
        /// is pressed.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }


        #endregion

        #region Windows Form Stuff
        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(110, 86);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Start Demo";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "C# ARTag Basic Demo";
            this.ResumeLayout(false);
        }
        #endregion

        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs the demo synchronously. main_ported returns only after a setup failure or after the
        /// GLUT loop returns, and the ARTag and camera shutdown below run in either case.
        /// </summary>
        void button1_Click(object sender, EventArgs e)
        {
            main_ported();

            close_artag_wrapped();
            if (Camera != null)
                Camera.Close();
        }

        /// <summary>
        /// GLUT idle callback that grabs a frame, runs detection on it, rebuilds the camera texture
        /// and requests a redraw, so the background and the detection result drawn next both come
        /// from the same frame.
        /// </summary>
        private void opengl_tick()
        {
            CvImage camImage = Camera.QueryFrame();

            try
            {
                // Get the IntPointer to the new image data
                cam_image = camImage.getPixelAddr(0, 0, 0);

                artag_set_output_image_mode_wrapped();
                artag_find_objects_wrapped(cam_image, rgb_greybar);
            }
            catch (AccessViolationException ace)
            {
                // An access violation from the native calls is reported, but the texture is still
                // rebuilt from cam_image below.
                MessageBox.Show(ace.ToString(), "ARTag Error: Find Objects",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }

            byte[] img;
            int start = 0; int pad = 0;
            int count = 0;
            try
            {
                // WARNING: COPYING IMAGES IS SLOW AND GIVES POOR PERFORMANCE
                // There are less memory intense ways of doing this, but is also
                // much more complex.
                
                // Copy unmanaged image from artag wrapper into managed image
                img = new byte[imageSize];
                // Copies exactly imageSize (230400) bytes from the native frame into a new managed
                // array each tick.
                Marshal.Copy(cam_image, img, 0, imageSize);

                // Place each image row at the start of a 1024 pixel texture row
                while (count < cam_height)
                {
                    // Example: row 0 goes from byte 0 to byte 0, row 1 from 960 to 3072, and row
                    // 239 from 229440 to 734208. The rest of each 3072-byte texture row is never
                    // sampled, since texture coordinates stop at 320/1024 and 240/1024.
                    Array.Copy(img, start, cam_tex_img, pad, cam_width * 3);

                    start = start + cam_width * 3;
                    pad = pad + 1024 * 3;
                    count = count + 1;
                }
                Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, camera_texID);
                // Uploads the full 1024x1024 texture each tick, reading the bytes in blue, green,
                // red order.
                Gl.glTexImage2D(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0, Tao.OpenGl.Gl.GL_RGB, 1024, 1024, 0,
                    Tao.OpenGl.Gl.GL_BGR_EXT, Tao.OpenGl.Gl.GL_UNSIGNED_BYTE, cam_tex_img);
                // Tell Glut to call the GLUT Display function ASAP after Idle
                // completes so it can render the updated image and data.
                Glut.glutPostRedisplay();

                // Check for OpenGL errors.
                int iError = Gl.glGetError();
                if (iError != Gl.GL_NO_ERROR)
                {
                    string sError = Glu.gluErrorString(iError);
                    MessageBox.Show("Error Text: " + sError, "OpenGL Gl_Tick Error",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            catch (Exception err)
            {
                // Reports the exception together with whatever GL error is pending at that moment.
                int iError = Gl.glGetError();
                string sError = Glu.gluErrorString(iError);
                MessageBox.Show(err.ToString() + "\n\nOpenGl Error: " + sError, "OpenGL Error: Bind Texture",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// GLUT display callback that draws the camera texture as a full-view background. If the
        /// array was found by the latest detection, it then draws shapes and the logo under the
        /// marker's matrix before swapping buffers.
        /// </summary>
        private void opengl_draw()
        {
            const char mirror_on = (char)0;

            // Fraction of the texture height that holds camera rows: 240 / 1024 = 0.234375;
            // horizontally it is 320 / 1024 = 0.3125.
            float vscaling = cam_height / 1024f;

            // Refresh the buffers and reset all attributes presently.
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT | Gl.GL_STENCIL_BUFFER_BIT);
            // Resetting the matrix makes the background quad draw in plain camera coordinates.
            Gl.glLoadIdentity();
            Gl.glDisable(Gl.GL_LIGHTING);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, camera_texID);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glColor3f(1, 1, 1);
            // Texture row 0 holds the frame's first row, so t = 0 goes on the top edge and t =
            // vscaling on the bottom.
            Gl.glTexCoord2f(0.0f, vscaling);
            // At z = -1024, with corners scaled by 1024, the quad lies exactly on the frustum's
            // sides and fills the window.
            Gl.glVertex3f((float)camera_opengl_dLeft, (float)camera_opengl_dBottom, -1024);
            Gl.glTexCoord2f(0.0f, 0.0f);
            Gl.glVertex3f((float)camera_opengl_dLeft, (float)camera_opengl_dTop, -1024);
            Gl.glTexCoord2f((float)(cam_width / 1024.0), 0.0f);
            Gl.glVertex3f((float)camera_opengl_dRight, (float)camera_opengl_dTop, -1024);
            Gl.glTexCoord2f((float)(cam_width / 1024.0), vscaling);
            Gl.glVertex3f((float)camera_opengl_dRight, (float)camera_opengl_dBottom, -1024);
            Gl.glEnd();

            char isFound = artag_is_object_found_wrapped(artag_object_id);

            // Any value other than 1 skips all marker geometry for this frame.
            if (isFound == 1)
            {

                // Sets the GL matrix from the detected pose, so the following vertices are placed
                // relative to the marker array.
                artag_set_object_opengl_matrix_wrapped(artag_object_id, mirror_on);
                Gl.glDisable(Gl.GL_TEXTURE_2D);
                Gl.glBegin(Gl.GL_TRIANGLES);
                Gl.glColor3f(1, 0, 0);
                Gl.glVertex3f(0, 0, 0);
                Gl.glColor3f(0, 1, 0);
                Gl.glVertex3f(10, 0, 0);
                Gl.glColor3f(0, 0, 1);
                Gl.glVertex3f(10, 0, 10);
                Gl.glColor3f(1, 0, 0);
                Gl.glVertex3f(0, 0, 0);
                Gl.glColor3f(0, 1, 0);
                Gl.glVertex3f(10, 0, 0);
                Gl.glColor3f(0, 0, 1);
                Gl.glVertex3f(10, 0, 10);
                Gl.glEnd();

                Gl.glBegin(Gl.GL_QUADS);
                Gl.glColor3f(0, 1, 0);
                Gl.glVertex3f(-5, 25, 0);
                Gl.glVertex3f(-5, 35, 0);
                Gl.glVertex3f(5, 35, 0);
                Gl.glVertex3f(5, 25, 0);
                Gl.glEnd();

                // Draws a 100-unit line along the marker's z axis, shading from red to blue.
                Gl.glBegin(Gl.GL_LINES);
                Gl.glColor3f(1, 0, 0);
                Gl.glVertex3f(0, 0, 0);
                Gl.glColor3f(0, 0, 1);
                Gl.glVertex3f(0, 0, 100);
                Gl.glEnd();

                Gl.glEnable(Gl.GL_TEXTURE_2D);
                // The logo quad spans x from -50 to 50 and y from 50 to 150 in marker units, with
                // t = 0 on the y = 150 edge.
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, pgm_texID);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glColor3f(1, 1, 1);
                Gl.glTexCoord2f(0.0f, 1);
                Gl.glVertex3f(-50, 50, 0);
                Gl.glTexCoord2f(0, 0.0f);
                Gl.glVertex3f(-50, 150, 0);
                Gl.glTexCoord2f(1, 0);
                Gl.glVertex3f(50, 150, 0);
                Gl.glTexCoord2f(1, 1);
                Gl.glVertex3f(50, 50, 0);
                Gl.glEnd();

            }

            // Presents the back buffer, matching the GLUT_DOUBLE mode set in main_ported.
            Glut.glutSwapBuffers();

            // Check for OpenGL errors.
            int iError = Gl.glGetError();
            if (iError != Gl.GL_NO_ERROR)
            {
                string sError = Glu.gluErrorString(iError);
                MessageBox.Show("Error Text: " + sError, "OpenGL Draw Error",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Only the viewport follows the window; the projection from main_ported is kept, so a
        /// window with a different aspect ratio stretches the image.
        /// </summary>
        private void opengl_reshape(int w, int h)
        {
            Gl.glViewport(0, 0, w, h);
        }

        private void opengl_mouse_moved(int x, int y)
        {
            int width = Glut.glutGet(Glut.GLUT_WINDOW_WIDTH);
            int height = Glut.glutGet(Glut.GLUT_WINDOW_HEIGHT);
        }

        private void opengl_mouse_clicked(int button, int state, int x, int y)
        {

        }
        /// <summary>
        /// Escape (27) ends the demo through terminate; every other key is ignored.
        /// </summary>
        public void opengl_key_down(byte key, int x, int y)
        {

            switch (key)
            {
                case 27: // Escape
                    terminate();
                    break;
            }
        }

        /// <summary>
        /// Destroys GLUT window 1, the id of the first window GLUT creates, then shuts down ARTag
        /// and the camera.
        /// </summary>
        private void terminate()
        {
            Glut.glutDestroyWindow(1);
            close_artag_wrapped();
            Camera.Close();
        }
        #endregion

        /// <summary>
        /// Sets up the camera, GLUT window, ARTag and textures in that order, and returns 1 after a
        /// message at the first failure. On success it blocks in glutMainLoop and returns 0 only
        /// when that loop returns.
        /// </summary>
        int main_ported()
        {
            try
            {
                // Camera grabbing thread
                // Change the camera by changing the first argument of CvCapture
                Camera = new CvCapture(CAM_NUM, false); 
            }
            catch (Exception query_exception)
            {
                MessageBox.Show("Can't start camera\n" + query_exception,
                    "SharperCV Error", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return 1;
            }

            // A zero frame height is taken to mean no camera is connected.
            if (Camera.Size.height == 0)
            {
                MessageBox.Show("It appears that no camera is connected. " +
                    "You should connect a camera before you start this application.", 
                    "SharperCV Error", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return (1);
            }

            // Initialize Glut and set up window
            Glut.glutInit();
            // The GL context exists only after glutCreateWindow, so every Gl call in this method
            // comes after it.
            Glut.glutInitDisplayMode(Glut.GLUT_RGBA | Glut.GLUT_DOUBLE | Glut.GLUT_DEPTH | Glut.GLUT_STENCIL);
            Glut.glutInitWindowSize(SCREEN_WIDTH, SCREEN_HEIGHT);
            Glut.glutInitWindowPosition(100, 100);
            Glut.glutCreateWindow("Tao_OpenGL_ARTag");
            Glut.glutSetWindowTitle("ARTag C# Demo ---- Tao OpenGL and SharperCV");

            // Set the clear color to black
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);

            // Prepare for the event loop
            Glut.glutDisplayFunc(new Glut.DisplayCallback(opengl_draw));
            // The idle callback drives capture and detection, and the display callback draws; the
            // other callbacks handle resizing, Escape and the mouse.
            Glut.glutIdleFunc(new Glut.IdleCallback(opengl_tick));
            Glut.glutReshapeFunc(new Glut.ReshapeCallback(opengl_reshape));
            Glut.glutKeyboardFunc(new Glut.KeyboardCallback(opengl_key_down));
            Glut.glutPassiveMotionFunc(new Glut.PassiveMotionCallback(opengl_mouse_moved));
            Glut.glutMouseFunc(new Glut.MouseCallback(opengl_mouse_clicked));

            // OpenGL switches
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glEnable(Gl.GL_TEXTURE_2D);
            Gl.glCullFace(Gl.GL_BACK);
            Gl.glFrontFace(Gl.GL_CW);

            // ARTag gets the same 320x240 size and 3 bytes per pixel that opengl_tick assumes when
            // it copies frames.
            if (init_artag_wrapped(cam_width, cam_height, 3) == 1)
            {
                MessageBox.Show("ERROR: Can't start ARTag\n");
                return (1);
            }

            // The following are not real camera params. real camera params can be re-introduced as soon as wis_artag can accept different focal lengths in x and y directions
            artag_set_camera_params_wrapped(DEFAULT_FX, DEFAULT_FY, cam_width / 2.0, cam_height / 2.0);

            if (load_array_file_wrapped(ARRAY_FILENAME) == -1)
            {
                MessageBox.Show("Error loading panel_set.cf", "ARTag Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return (1);
            }
            // The returned id is stored for opengl_draw; -1 stops setup.
            artag_object_id = artag_associate_array_wrapped("base0");
            if (artag_object_id == -1)
            {
                MessageBox.Show("Error associating array", "ARTag Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return (1);
            }

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();

            // Setup OpenGl to display the captured image image correctly
            camera_opengl_dRight = cam_width / 2200.0;
            // dRight = 320 / 2200 ≈ 0.1455 and dTop = 240 / 2200 ≈ 0.1091, that is (size / 2) /
            // 1100, the pinhole half-extents at distance 1.
            camera_opengl_dLeft = -1 * camera_opengl_dRight;
            camera_opengl_dTop = cam_height / 2200.0;
            camera_opengl_dBottom = -1 * camera_opengl_dTop;

            // With near 1 and far 102500, the background quad at distance 1024 sits well inside
            // the depth range.
            Gl.glFrustum(camera_opengl_dLeft, camera_opengl_dRight, camera_opengl_dBottom, camera_opengl_dTop, 1, 102500);
            // After scaling, right ≈ 148.95 and top ≈ 111.71, the frustum's half-extents at z =
            // -1024.
            camera_opengl_dLeft *= 1024f; camera_opengl_dRight *= 1024f;
            camera_opengl_dBottom *= 1024f; camera_opengl_dTop *= 1024f;

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            // Setup OpenGl to render texture without mipmaps
            int[] guiTextures = new int[1];
            // guiTextures is reused, so camera_texID must be read before the second glGenTextures
            // call overwrites element 0.
            Gl.glGenTextures(1, guiTextures);
            camera_texID = guiTextures[0];
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, camera_texID);
            // The default minification filter expects mipmaps, so a single-level texture samples
            // only once it is switched to linear filtering.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);

            Gl.glGenTextures(1, guiTextures);

            // Create second texture for ARTag Logo
            pgm_texID = guiTextures[0];
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, pgm_texID);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);

            // Use a simple C# .ppm file reader to get a usable image
            try
            {
                // The file must be a 512x512 RGB image; only its last 512 * 512 * 3 bytes are
                // used, so the header is never parsed.
                texpgm = ReadPpmFileToArray("ARTag_Logo_CSharp.ppm", 512, 512);

                if (texpgm != null)
                {
                    
                    // pgm_texID is still bound from the earlier bind, so this upload goes to the
                    // logo texture.
                    Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, 512, 512, 0, 
                        Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, texpgm);
                }
                else
                {
                    MessageBox.Show("Couldn't load <ARTag_Logo.ppm>\n",
                        "File Reading Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return 1;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error in Main\nError Text: " + e, "OpenGL Test Error:",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Error);
                return 1;
            }

            // Check for OpenGL errors.
            int iError = Gl.glGetError();
            // Any GL error left over from setup aborts before the window is shown.
            if (iError != Gl.GL_NO_ERROR)
            {
                string sError = Glu.gluErrorString(iError);
                MessageBox.Show("Error in Main\nError Text: " + sError, "OpenGL Error:",
                   System.Windows.Forms.MessageBoxButtons.OK,
                   System.Windows.Forms.MessageBoxIcon.Error);
                return 1;
            }

            // Make the window visible and start the event loop
            Glut.glutShowWindow();
            Glut.glutMainLoop();

            return 0;
        }

        // Simple PPM reader
        private byte[] ReadPpmFileToArray(string file_name, int width, int height)
        {
            // Skips the header by seeking width * height * 3 bytes back from the end of the file.
            // For a 512x512 image that is 786432 bytes, read into a 786475-byte array whose last
            // 43 bytes stay zero.
            int size = width * height;

            byte[] pgm = new byte[(size * 3) + 43];

            try
            {
                // Open an input stream and point it to the file you want.
                System.IO.FileStream fin = new System.IO.FileStream(file_name, System.IO.FileMode.Open, System.IO.FileAccess.Read);

                // Skip the header: the pixel bytes are the file's last width * height * 3, and
                // they are read into the start of the buffer array 'pgm'.
                fin.Seek(-size * 3, System.IO.SeekOrigin.End);
                fin.Read(pgm, 0, pgm.Length);

                // Close it.
                fin.Close();
            }
            catch (Exception e)
            {
                // Any failure, including a file shorter than the pixel block, where the seek
                // before the start throws, returns null; main_ported treats null as a load error.
                MessageBox.Show("Close the file if it is open." + System.Environment.NewLine + e.ToString(),
                    "Error Reading PPM File",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return null;
            }

            return pgm;
        }
    }
}
