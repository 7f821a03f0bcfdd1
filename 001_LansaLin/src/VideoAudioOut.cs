/*
 * Plays received audio for one caster tile. NewVideoAudioOut reacts to each update: it opens a
 * VideoAudioOut when data arrives, feeds it every audio chunk and keeps a running audio position,
 * and it closes the output when an update carries nothing. VideoAudioOut owns the wave device,
 * follows the panel's play, volume and mute controls, and saves the volume when disposed.
 */
using System;
using LumiSoft.Media.Wave;
using LansaLin.Client;

namespace LansaLin
{
    class NewVideoAudioOut
    {
        AVPanel myAVPanel;
        uint myUserKey;
        bool myEnabled;
        VideoAudioOut myOut;
        long myAudioTicks;
        long myLastAudioTicks;

        public uint UserKey
        {
            get { return myUserKey; }
        }
        public bool Enabled
        {
            get { return myEnabled; }
        }

        public NewVideoAudioOut(AVPanel avp)
        {
            myAVPanel = avp;
            // UserKey reads UInt32.MaxValue until the first non-null update, and it keeps the last
            // key after the output is closed.
            myUserKey = UInt32.MaxValue;
            myEnabled = false;
            myOut = null;
        }

        public void Update(AudioVideoOutStruct avout,long updateTicks)
        {
            if (avout == null)
            {
                if (myEnabled)
                {
                    Destroy();
                }
            }
            else
            {
                myUserKey = avout.UserKey;
                if (!myEnabled)
                {
                    Create();
                }
                // Only the value from the last chunk played is kept, and chunks that were not
                // played return 0.
                long audioTicks = 0;
                if (avout.Audio != null)
                {
                    foreach (TicksAudio audio in avout.Audio)
                    {
                        audioTicks = myOut.PlayAudio(audio);
                    }
                }
                if (audioTicks > 0)
                {
                    myAudioTicks = audioTicks;
                    myLastAudioTicks = myAudioTicks;
                }
                else
                {
                    // With no fresh audio, a positive position keeps advancing by updateTicks and
                    // drops to 0 once it runs more than 30000000 past the last position reported
                    // by playback.
                    if(myAudioTicks > 0)
                    {
                        myAudioTicks += updateTicks;
                        if(myAudioTicks-myLastAudioTicks>30000000)
                        {
                            myAudioTicks = 0;
                        }
                    }
                }
            }
        }

        void Create()
        {
            if (myEnabled)
                return;
            myEnabled = true;
            myOut = new VideoAudioOut();
            myOut.Create(myAVPanel);
        }
        void Destroy()
        {
            myEnabled = false;
            Utils.SafeDispose(ref myOut);
        }
    }

    /// <summary>
    /// 受信した音声を再生します。
    /// </summary>
    class VideoAudioOut : IDisposable
    {
        WaveOut myWaveOutput;
        AVPanel myPanel;
        bool myOnPlay;

        #region コンストラクタ

        public VideoAudioOut()
        {
        }

        #endregion

        #region メソッド

        public void Create(AVPanel panel)
        {
            myPanel = panel;
            try
            {
                // Opens the first output device at 48000 samples per second, 16 bits and one
                // channel. When that fails the output stays null, and playback, volume and mute
                // then do nothing.
                myWaveOutput = new WaveOut(WaveOut.Devices[0], 48000, 16, 1);
            }
            catch { myWaveOutput = null; }

            // The play and volume handlers replace any earlier ones on the panel, while the mute
            // handler is added to its event.
            myPanel.PlayChangedEvent = PlayChangedEvent;
            myPanel.VolumeChangedEvent = VolumeChangedEvent;
            myPanel.MuteChagedEvent += MuteChagedEvent;

            // A new caster's tile starts playing; then the play state is synced and the saved
            // volume, which defaults to "50", applied.
            myPanel.OnPlay = true;
            PlayChangedEvent(myPanel.OnPlay);
            string value = Config.Get("volume", "50");
            myPanel.Volume = int.Parse(value);
            VolumeChangedEvent(myPanel.Volume);
        }

        public void Dispose()
        {
            // Must follow Create, since it reads the panel's volume to store it before detaching.
            Config.Set("volume", myPanel.Volume.ToString());
            myPanel.PlayChangedEvent = null;
            myPanel.VolumeChangedEvent = null;
            myPanel = null;
            Utils.SafeDispose(ref myWaveOutput);
        }

        void PlayChangedEvent(bool value)
        {
            myOnPlay = value;
        }

        void VolumeChangedEvent(int value)
        {
            if (myWaveOutput == null)
                return;

            myWaveOutput.Volume = value;
        }

        void MuteChagedEvent(bool on)
        {
            if (myWaveOutput != null)
            {
                myWaveOutput.SetMute(on);
            }
        }

        #endregion

        #region PlayAudio

        public long PlayAudio(TicksAudio audio)
        {
            if (myWaveOutput == null)
                return 0;
            // Returns whatever WaveOut.Play reports for the chunk and its ticks, or 0 when there
            // is no device or the panel is not playing.
            if (myOnPlay)
            {
                return myWaveOutput.Play(audio.Data, 0, audio.Data.Length, audio.Ticks);
            }
            return 0;
        }

        #endregion
    }
}
