using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LumiSoft.Media.Wave;
using LansaLin.Client;

namespace LansaLin
{
    /// <summary>
    /// 마이크(및 PC 소리)를 녹음해 송출합니다. 48 kHz 16-bit mono, WAVEIN_BUFFER_SIZE 단위로 받아
    /// 송출 음량을 적용하고 UIClient.EnqueueAudio 에 넘깁니다. AudioCaptureMode: 0 마이크,
    /// 1 마이크 + PC 소리, 2 PC 소리.
    /// </summary>
    class VideoAudioIn : IDisposable
    {
        readonly UIClient myClient;
        readonly AVPanel myPanel;
        readonly SynchronizationContext myWindowThread = SynchronizationContext.Current;
        readonly Queue<byte[]> myLoopback = new Queue<byte[]>();
        WavInDevice[] myDevices = new WavInDevice[0];
        WaveIn myMicrophone;
        WaveIn myPcSound;
        string mySourceName;
        int myCaptureMode;
        bool myOnAir;

        public VideoAudioIn(UIClient client, AVPanel panel)
        {
            myClient = client;
            myPanel = panel;
            AudioSourceRefresh();
        }

        public string[] AudioSources
        {
            get { return myDevices.Select(device => device.Name).ToArray(); }
        }

        public string AudioSourceName
        {
            get { return mySourceName; }
        }

        public string AudioSourceDescription
        {
            get
            {
                if (myCaptureMode == 2) return "PC 소리";
                if (string.IsNullOrEmpty(mySourceName)) return null;
                return myCaptureMode == 1 ? mySourceName + " + PC 소리" : mySourceName;
            }
        }

        public bool HasAudioSource
        {
            get { return myCaptureMode == 2 ? WaveIn.LoopbackDevices.Length > 0 : SelectedDevice != null; }
        }

        public int AudioCaptureMode
        {
            get { return myCaptureMode; }
            set
            {
                myCaptureMode = Math.Max(0, Math.Min(2, value));
                Restart();
            }
        }

        /// <summary>
        /// Reads the devices again; the selection stays when its device is still there, else the
        /// first device is taken.
        /// </summary>
        public void AudioSourceRefresh()
        {
            myDevices = WaveIn.Devices;
            if (SelectedDevice == null)
            {
                mySourceName = myDevices.Length > 0 ? myDevices[0].Name : null;
            }
        }

        public void AudioSourceSelect(string name)
        {
            if (myDevices.Any(device => device.Name == name))
            {
                mySourceName = name;
                Restart();
            }
        }

        WavInDevice SelectedDevice
        {
            get { return myDevices.FirstOrDefault(device => device.Name == mySourceName); }
        }

        /// <summary>
        /// Stays off when no source of the capture mode can be opened.
        /// </summary>
        public bool AudioOnAir
        {
            get { return myOnAir; }
            set
            {
                Close();
                myOnAir = value && Open();
            }
        }

        void Restart()
        {
            if (myOnAir)
            {
                AudioOnAir = true;
            }
        }

        bool Open()
        {
            try
            {
                if (myCaptureMode != 2 && SelectedDevice != null)
                {
                    myMicrophone = new WaveIn(SelectedDevice, CLIENT_AUDIO_CONST.SAMPLE_RATE, CLIENT_AUDIO_CONST.BITS_PER_SAMPLE, CLIENT_AUDIO_CONST.CHANNELS, CLIENT_AUDIO_CONST.WAVEIN_BUFFER_SIZE);
                    myMicrophone.BufferFull += Microphone_BufferFull;
                }
                if (myCaptureMode != 0 && WaveIn.LoopbackDevices.Length > 0)
                {
                    myPcSound = new WaveIn(WaveIn.LoopbackDevices[0], CLIENT_AUDIO_CONST.SAMPLE_RATE, CLIENT_AUDIO_CONST.BITS_PER_SAMPLE, CLIENT_AUDIO_CONST.CHANNELS, CLIENT_AUDIO_CONST.WAVEIN_BUFFER_SIZE);
                    myPcSound.BufferFull += PcSound_BufferFull;
                }
                if (myMicrophone == null && myPcSound == null)
                {
                    return false;
                }
                myMicrophone?.Start();
                myPcSound?.Start();
                return true;
            }
            catch (Exception e)
            {
                D.Dump(D.LEVEL.ERROR, e);
                Close();
                return false;
            }
        }

        void Close()
        {
            Utils.SafeDispose(ref myMicrophone);
            Utils.SafeDispose(ref myPcSound);
            lock (myLoopback)
            {
                myLoopback.Clear();
            }
        }

        void Microphone_BufferFull(byte[] buffer)
        {
            byte[] pcSound = null;
            lock (myLoopback)
            {
                if (myLoopback.Count > 0) pcSound = myLoopback.Dequeue();
            }
            if (pcSound != null)
            {
                AudioGain.MixPcm16(buffer, pcSound);
            }
            Send(buffer);
        }

        void PcSound_BufferFull(byte[] buffer)
        {
            if (myMicrophone == null)
            {
                Send(buffer);
                return;
            }
            lock (myLoopback)
            {
                // Keeps at most a second of PC sound waiting for the microphone.
                if (myLoopback.Count < CLIENT_AUDIO_CONST.AUDIO_PACKET_PER_SECOND) myLoopback.Enqueue(buffer);
            }
        }

        /// <summary>
        /// The level that UIClient.EnqueueAudio reports (0 for silence it holds back) goes to the
        /// tile on the window's thread; the tile need not be on screen.
        /// </summary>
        void Send(byte[] buffer)
        {
            int level = myClient == null ? 0 : myClient.EnqueueAudio(AudioGain.ScalePcm16(buffer, AudioGain.TransmitPercent));
            if (myPanel != null && myWindowThread != null)
            {
                myWindowThread.Post(delegate { if (myOnAir) myPanel.OutLevel = level; }, null);
            }
        }

        public void Dispose()
        {
            myOnAir = false;
            Close();
        }
    }
}
