/*
 * Handles one volume key press given as two integer arguments: a mute-toggle flag and a signed
 * step. If a window with the tag title already exists, the arguments are posted to it and this
 * process exits. Otherwise this process applies the change itself, shows the form as an overlay
 * and runs it until the form's timer closes it.
 */
namespace volume
{
    using System;
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    internal static class Program
    {
        /// <summary>
        /// Both values must equal the ones the form switches on; 0x0400 is the start of the user
        /// message range.
        /// </summary>
        private const int WM_VOLUME_BY_MIXER = 0x0400 + 48;
	    private const int WM_VOLUME_BY_HOTKEY_REPEAT = 0x0400 + 49;

        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("User32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        [STAThread]
        private static void Main(string[] args)
        {
            if(args.Length==0) return;

            IntPtr hVolumeWindow=FindWindow(null,"_hVolume_UI_for_Tag_");
		    if(hVolumeWindow.ToInt32()!=0){
			    // The running form passes only lParam, the step, to its adjust routine, so the
			    // toggle flag in wParam is not read there.
			    PostMessage(hVolumeWindow,WM_VOLUME_BY_HOTKEY_REPEAT,
				    int.Parse(args[0]),int.Parse(args[1]));
			    return ;
		    }


            int ToggleMute = int.Parse(args[0]);
		    int Step = int.Parse(args[1]);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            volume objUI = new volume();
            float RealVolume = objUI.device.AudioEndpointVolume.MasterVolumeLevelScalar;
            bool IsMuted = objUI.device.AudioEndpointVolume.Mute;

            if (ToggleMute == 1)
            {
                if (IsMuted == true)
                {
                    IsMuted = objUI.device.AudioEndpointVolume.Mute = false;
                }
                else
                {
                    IsMuted = objUI.device.AudioEndpointVolume.Mute = true;
                }
            }
            float RealVolumeAdj;
            // Example: a level of 0.5 with Step 1 becomes 0.5625, which is shown as bar 10. A
            // level of 0.97 plus one step gives 1.0325, which is clamped to 1.0 below.
            if (Step > 0)
            {
                if (IsMuted == true)
                {
                    IsMuted = objUI.device.AudioEndpointVolume.Mute = false;
                }
                RealVolumeAdj = RealVolume + 0.0625f;
            }
            else if (Step < 0)
            {
                if (IsMuted == true)
                {
                    IsMuted = objUI.device.AudioEndpointVolume.Mute = false;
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
            objUI.UpdateUI(RealVolumeAdj);
            objUI.ShowTicking = 0;
            objUI.device.AudioEndpointVolume.MasterVolumeLevelScalar = RealVolumeAdj;

            Application.Run(objUI);
        }
    }
}
