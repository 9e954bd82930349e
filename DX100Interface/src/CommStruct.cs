namespace DX100Interface
{
    /// <summary>
    /// Protocol numbers kept in DX100_IF.COMMOBJ.protocol.
    /// </summary>
    public class CommStruct
    {
        public const int RTU = 0;
        public const int ASCII = 1;
        public const int ZALDEDOR = 2;
    }
}
