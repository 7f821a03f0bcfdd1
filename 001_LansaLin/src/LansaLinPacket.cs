using System;

namespace LansaLin
{
    /// <summary>
    /// One frame of a recording, parsed as the senders in PacketMaker and the send queues write it:
    /// [token][i32 length], then for audio/video the caster slot, for screen and whiteboard a zero
    /// time field, then the codes; recording-only frames start with their code.
    /// </summary>
    internal class LansaLinPacket
    {
        public TOKEN_ID TokenId;
        public ushort CasterPos;
        public PACKET.SCREEN_CODE ScreenCode;
        public PACKET.SCREEN_CONTROL_CODE ScreenControlCode;
        public ushort BitmapPartIndex;

        public PACKET.TOKEN_VOD_KEYFRAME_ID VodKeyFrameCode;
        /// <summary>
        /// USER_CONNECT keyframe: u16 count, then one byte per header user in key order.
        /// </summary>
        public bool[] VodUserConnectedArray;

        public PACKET.VOD_CHAT_CODE VodChatCode;
        public uint UserKey;
        public long Ticks;
        public byte[] ChatBytes;
        public string UserAlias;
        public USER_LEVEL_CODE UserLevel;
        public bool connected;
        public LectureInfoStruct LectureInfo;
        public ClientCasterStruct[] Casters;

        public static LansaLinPacket FromBytes(byte[] bytes)
        {
            var p = new LansaLinPacket();
            p.TokenId = (TOKEN_ID)bytes[0];
            var gb = new GetBuffer(bytes);
            switch (p.TokenId)
            {
                case TOKEN_ID.AUDIO:
                case TOKEN_ID.VIDEO:
                    p.CasterPos = gb.Get16u();
                    break;
                case TOKEN_ID.SCREEN:
                    gb.Get16u(); // Time
                    p.ScreenCode = (PACKET.SCREEN_CODE)gb.Get16u();
                    if (p.ScreenCode == PACKET.SCREEN_CODE.CONTROL) p.ScreenControlCode = (PACKET.SCREEN_CONTROL_CODE)gb.Get16u();
                    else if (p.ScreenCode == PACKET.SCREEN_CODE.BITMAP_PART_V2) p.BitmapPartIndex = gb.Get16u();
                    break;
                case TOKEN_ID.VOD_KEYFRAME:
                    p.VodKeyFrameCode = (PACKET.TOKEN_VOD_KEYFRAME_ID)gb.Get16u();
                    if (p.VodKeyFrameCode == PACKET.TOKEN_VOD_KEYFRAME_ID.USER_CONNECT)
                    {
                        p.VodUserConnectedArray = new bool[gb.Get16u()];
                        for (int i = 0; i < p.VodUserConnectedArray.Length; i++) p.VodUserConnectedArray[i] = gb.GetBool();
                    }
                    break;
                case TOKEN_ID.VOD_CHAT:
                    p.ReadVodChat(gb);
                    break;
            }
            return p;
        }

        /// <summary>
        /// The inverse of PacketMaker.MakeVodChat, MakeVodUserInfo, MakeVodLectureInfo and
        /// MakeVodCasterInfo.
        /// </summary>
        void ReadVodChat(GetBuffer gb)
        {
            VodChatCode = (PACKET.VOD_CHAT_CODE)gb.Get16u();
            switch (VodChatCode)
            {
                case PACKET.VOD_CHAT_CODE.CHAT:
                    UserKey = gb.Get32u();
                    Ticks = gb.Get64();
                    ChatBytes = gb.Get(gb.Get16u());
                    break;
                case PACKET.VOD_CHAT_CODE.USER_INFO:
                    UserKey = gb.Get32u();
                    UserAlias = gb.GetStr16();
                    UserLevel = (USER_LEVEL_CODE)gb.GetByte();
                    connected = gb.GetBool();
                    break;
                case PACKET.VOD_CHAT_CODE.LECTURE_INFO:
                    LectureInfo = LectureInfoStruct.GetFromVodBuffer(gb);
                    break;
                case PACKET.VOD_CHAT_CODE.CASTER_INFO:
                    Casters = new ClientCasterStruct[gb.Get16u()];
                    for (int i = 0; i < Casters.Length; i++) Casters[i] = ClientCasterStruct.GetFromBuffer(gb);
                    break;
            }
        }
    }
}
