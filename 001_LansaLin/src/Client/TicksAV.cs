/*
 * Plain immutable holders: a timestamp paired with audio bytes or with a bitmap, plus a per-user
 * bundle of one video frame and a list of audio chunks. The constructors store the references they
 * are given.
 */
using System;
using System.Collections.Generic;

namespace LansaLin.Client
{
    internal class TicksAudio
    {
        public readonly Int64 Ticks;
        public readonly byte[] Data;
        public TicksAudio(Int64 ticks, byte[] data)
        {
            Ticks = ticks;
            Data = data;
        }
    }

    internal class TicksVideo
    {
        public readonly Int64 Ticks;
        public readonly BitmapOutStruct Data;
        public TicksVideo(Int64 ticks, BitmapOutStruct data)
        {
            Ticks = ticks;
            Data = data;
        }
    }

    internal sealed class AudioVideoOutStruct
    {
        public readonly uint UserKey;
        public readonly TicksVideo Video;
        /// <summary>
        /// The list object is shared with whoever built it, so readonly protects only the field,
        /// not the list contents.
        /// </summary>
        public readonly LinkedList<TicksAudio> Audio;
        public AudioVideoOutStruct(uint UserKey, TicksVideo Video, LinkedList<TicksAudio> Audio)
        {
            this.UserKey = UserKey;
            this.Video = Video;
            this.Audio = Audio;
        }
    }

    internal sealed class BitmapOutStruct
    {
        public readonly PortBitmap Bitmap;
        public BitmapOutStruct(PortBitmap Bitmap)
        {
            this.Bitmap = Bitmap;
        }
    }
}
