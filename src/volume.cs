/*
 * Shows a borderless, topmost overlay whose background image shows the default playback level in
 * seventeen bands, and closes it about three seconds after the last update. The window title also
 * serves as a tag. New launches of the program and the endpoint volume callback both find the
 * window by that title and post user messages to it. Those messages reach DefWndProc, which calls
 * the adjust routine. That routine steps the default endpoint, redraws the image and copies the
 * level to every other active playback endpoint. Each redraw resets the tick counter, so repeated
 * presses keep the overlay open.
 */
namespace volume
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;
    using global::volume.Properties;
    using CoreAudioApi;

    public class volume : Form
    {
        private const int WM_SHOW_VOLUME=0x0400+33;
	    private const int WM_VOLUME_BY_MIXER = 0x0400 + 48;
	    private const int WM_VOLUME_BY_HOTKEY_REPEAT = 0x0400 + 49;
        /// <summary>
        /// Milliseconds before the overlay closes; timer1_Tick adds the timer interval to
        /// showticking and closes the form once the total reaches this value.
        /// </summary>
        private const int ShowTicks=3000;

        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [DllImport("User32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        public MMDevice device;
	    public MMDevice device2;
	    MMDeviceCollection devCollection;
	    /// <summary>
	    /// Position of the default endpoint within devCollection; the adjust routine skips this
	    /// index when it copies the level to the other endpoints.
	    /// </summary>
	    int defaultIndex;

        /// <summary>
        /// Milliseconds elapsed since the last UpdateUI; it is reset to zero there, and by Program
        /// through ShowTicking.
        /// </summary>
        private int showticking;
        private IContainer components;
        private Timer timer1;

        public volume()
        {
            this.InitializeComponent();
            MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
            
            device = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender,ERole.eMultimedia);
            device.AudioEndpointVolume.OnVolumeNotification +=
                new AudioEndpointVolumeNotificationDelegate(AudioEndpointVolume_OnVolumeNotification);

            devCollection=devEnum.EnumerateAudioEndPoints(EDataFlow.eRender,EDeviceState.DEVICE_STATE_ACTIVE);
            // If no active endpoint matches the default's ID, defaultIndex keeps its initial value
            // of 0.
            for (int t = 0; t < devCollection.Count; t++)
            {
                device2 = devCollection[t];
                if(device2.ID==device.ID){
                    defaultIndex =t;
                    break;
                }
            }
        
        }

        /// <summary>
        /// Posting instead of adjusting here queues the work on the thread that owns the window.
        /// With both parameters 0, the adjust routine takes a zero step, so it only re-reads the
        /// level, redraws the image and copies the level to the other endpoints.
        /// </summary>
        private void AudioEndpointVolume_OnVolumeNotification(AudioVolumeNotificationData data)
        {
		    IntPtr hVolumeWindow=volume.FindWindow(null,"_hVolume_UI_for_Tag_");
		    if(hVolumeWindow.ToInt32()!=0) 
		    {
		   	    volume.PostMessage(hVolumeWindow,WM_VOLUME_BY_MIXER,0,0);
            }
        }

        public int ShowTicking
        {
            get
            {
                return this.showticking;
            }
            set
            {
                this.showticking = value;
            }
        }

        /// <summary>
        /// Steps the default endpoint by 1/16 in the direction of the sign of Step, or keeps
        /// its level when Step is 0. It then copies the result to every other active render
        /// endpoint. Any nonzero step clears mute first.
        /// </summary>
        private void ReEntryUIAgain(int Step)
        {
            // The default endpoint is looked up again, so the step and the skip index follow a
            // default that changed after the constructor ran.
            MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
            device = devEnum.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);
            devCollection = devEnum.EnumerateAudioEndPoints(EDataFlow.eRender, EDeviceState.DEVICE_STATE_ACTIVE);

            float RealVolume = device.AudioEndpointVolume.MasterVolumeLevelScalar;
            bool IsMuted = device.AudioEndpointVolume.Mute;
            float RealVolumeAdj;

            if (Step > 0)
            {
                if (IsMuted == true)
                {
                    IsMuted = device.AudioEndpointVolume.Mute = false;
                }
                RealVolumeAdj = RealVolume + 0.0625f;
            }
            else if (Step < 0)
            {
                if (IsMuted == true)
                {
                    IsMuted = device.AudioEndpointVolume.Mute = false;
                }
                RealVolumeAdj = RealVolume - 0.0625f;
            }
            else
            {
                RealVolumeAdj = RealVolume;
            }
            
            if (RealVolumeAdj > 1.0f)
            {
                RealVolumeAdj = 1.0f;
            }
            else if (RealVolumeAdj < 0.0f)
            {
                RealVolumeAdj = 0.0f;
            }
            this.UpdateUI(RealVolumeAdj);
            device.AudioEndpointVolume.MasterVolumeLevelScalar = RealVolumeAdj;

            // The collection was enumerated again above, so the index is looked up again; if the
            // default is absent, the previous value is kept.
            for (int t = 0; t < devCollection.Count; t++)
            {
                device2 = devCollection[t];
                if (device2.ID == device.ID)
                {
                    defaultIndex = t;
                    break;
                }
            }
            // Example: with three active endpoints and the default at index 1, indices 0 and 2 are
            // set to the new level.
            for (int t = 0; t < devCollection.Count; t++)
            {
                if (t != defaultIndex) devCollection[t].AudioEndpointVolume.MasterVolumeLevelScalar = RealVolumeAdj;
            }
            return ;
        }

        /// <summary>
        /// Chooses one of 17 images, one per multiple of 1/16. Each threshold lies halfway between
        /// two multiples, at (k + 0.5) / 16, so the level is rounded to the nearest multiple.
        /// Example: 0.5 is at least 0.46875 and below 0.53125, which gives bar 9, the image for
        /// 8/16.
        /// </summary>
        public void UpdateUI(float RealVolume)
        {
            if (RealVolume < 0.03125f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_1;
            }
            else if (RealVolume < 0.09375f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_2;
            }
            else if (RealVolume < 0.15625f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_3;
            }
            else if (RealVolume < 0.21875f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_4;
            }
            else if (RealVolume < 0.28125f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_5;
            }
            else if (RealVolume < 0.34375f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_6;
            }
            else if (RealVolume < 0.40625f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_7;
            }
            else if (RealVolume < 0.46875f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_8;
            }
            else if (RealVolume < 0.53125f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_9;
            }
            else if (RealVolume < 0.59375f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_10;
            }
            else if (RealVolume < 0.65625f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_11;
            }
            else if (RealVolume < 0.71875f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_12;
            }
            else if (RealVolume < 0.78125f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_13;
            }
            else if (RealVolume < 0.84375f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_14;
            }
            else if (RealVolume < 0.90625f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_15;
            }
            else if (RealVolume < 0.96875f)
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_16;
            }
            else
            {
                this.BackgroundImage = Resources.OSD_Volome_bar_17;
            }
            // Resetting the counter restarts the three-second close delay on every update.
            this.showticking = 0;
            this.Opacity = 1.0;
            this.Invalidate();
        }

        /// <summary>
        /// Form's WndProc passes messages it does not handle itself on to DefWndProc, and these
        /// user-range messages are caught here. Both kinds carry the step in lParam.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            switch (m.Msg)
		    {
			    case WM_VOLUME_BY_MIXER:
			   	    {
				   	    this.ReEntryUIAgain(m.LParam.ToInt32());
				   	    break;
			   	    }
			    case WM_VOLUME_BY_HOTKEY_REPEAT:
			   	    {
				   	    this.ReEntryUIAgain(m.LParam.ToInt32());
				   	    break;
			   	    }
			    default:
			   	    {
                    base.DefWndProc(ref m);
                    break;
                }   
		    }
        }

        private void volume_Load(object sender, EventArgs e)
        {
            // Making the back color the transparency key lets the magenta areas of the background
            // image show through.
            base.TransparencyKey = this.BackColor;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The title set here is the tag that Program and the notification handler search for, so
        /// it must stay equal to the string passed to FindWindow.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            this.timer1.Enabled = true;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Magenta;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            base.ClientSize = new System.Drawing.Size(310, 160);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.DoubleBuffered = true;
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            base.Name = "volume";
            base.ShowInTaskbar = false;
            base.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "_hVolume_UI_for_Tag_";
            base.TopMost = true;
            base.TransparencyKey = System.Drawing.Color.Magenta;
            base.Load += new System.EventHandler(this.volume_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// No interval is set, so the timer uses its 100 ms default and about 30 ticks pass before
        /// Close. Closing the main form ends Application.Run.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            this.showticking += this.timer1.Interval;
            if (this.showticking >= ShowTicks)
            {
                this.Close();
            }
        }
    }
}
