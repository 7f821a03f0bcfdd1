namespace LansaLin
{
    /// <summary>
    /// A user of the lecture. The state flags come from the 32 flag bytes of USER_INFO, packed by
    /// BitFields in the order declared here (most significant bit first).
    /// </summary>
    internal class ClientUserStruct
    {
        public readonly uint UserKey;
        public readonly string UserLoginId;
        public readonly string UserAlias;
        public USER_LEVEL_CODE UserLevel;
        public System.DateTime LoginTime;

        [BitFields.BitFieldLength(1)]
        public bool connected;
        [BitFields.BitFieldLength(1)]
        public bool kicked;
        [BitFields.BitFieldLength(1)]
        public bool muted;

        public ClientUserStruct(uint UserKey, string UserLoginId, string UserNickName)
        {
            this.UserKey = UserKey;
            this.UserLoginId = UserLoginId;
            UserAlias = COMMON_COMPILE_CONST.GetAlias(UserLoginId, UserNickName);
        }

        public byte[] Bytes
        {
            set { BitFields.FromByteArray(this, value); }
        }

        /// <summary>
        /// A recording sets the online state directly.
        /// </summary>
        public bool Connected4Vod
        {
            set { connected = value; }
        }
    }

    /// <summary>
    /// One of the 16 caster slots. On the wire and in recordings: u32 UserKey, then
    /// CASTER_FLAGS_COUNT flag bytes packed by BitFields. UserKey uint.MaxValue is an empty slot.
    /// </summary>
    internal class ClientCasterStruct
    {
        public uint UserKey = uint.MaxValue;

        [BitFields.BitFieldLength(1)]
        public bool Connected;

        public static ClientCasterStruct GetFromBuffer(GetBuffer buf)
        {
            var caster = new ClientCasterStruct();
            caster.UserKey = buf.Get32u();
            BitFields.GetFromBuffer(caster, buf, GLOBAL_CONST.CASTER_FLAGS_COUNT);
            return caster;
        }

        public void PutIntoVodBuffer(PutBuffer buf)
        {
            buf.Put32(UserKey);
            BitFields.PutIntoBuffer(this, buf, GLOBAL_CONST.CASTER_FLAGS_COUNT);
        }
    }
}
