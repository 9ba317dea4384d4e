// Stand-in for Microsoft SQL Server: the server side of the NTLM exchange (MS-NLMP) that
// Integrated Security sends, bare or inside SPNEGO. It writes a CHALLENGE for the client's
// NEGOTIATE; the AUTHENTICATE that follows is accepted without being checked.
using System.Text;

namespace SqlServer;

static class Ntlm
{
    static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");
    static readonly byte[] NtlmOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };

    public static byte[] Challenge(byte[] token)
    {
        int at = token.AsSpan().IndexOf(Signature);
        if (at < 0 || token.Length < at + 16)
            throw new IOException("no NTLM NEGOTIATE in the SSPI data");
        uint flags = BitConverter.ToUInt32(token, at + 12);
        byte[] challenge = Build(flags);
        if (at == 0)
            return challenge;
        // SPNEGO NegTokenResp: accept-incomplete, mech NTLMSSP, response token
        byte[] inner = Concat(new byte[] { 0xA0, 0x03, 0x0A, 0x01, 0x01 }, Der(0xA1, NtlmOid), Der(0xA2, Der(0x04, challenge)));
        return Der(0xA1, Der(0x30, inner));
    }

    static byte[] Build(uint clientFlags)
    {
        uint flags = 0x00000001 | 0x00000004 | 0x00000200 | 0x00010000 | 0x00800000 |
            (clientFlags & (0x10u | 0x20u | 0x8000u | 0x80000u | 0x02000000u | 0x20000000u | 0x40000000u | 0x80000000u));
        // The target name and AV pairs are fixed here, where a SQL Server host fills in its own
        // NetBIOS and DNS computer and domain names.
        byte[] target = Encoding.Unicode.GetBytes("SQLSERVER");
        var info = new MemoryStream();
        void Pair(int id, byte[] value) { info.Write(BitConverter.GetBytes((ushort)id)); info.Write(BitConverter.GetBytes((ushort)value.Length)); info.Write(value); }
        Pair(2, target);
        Pair(1, target);
        Pair(4, Encoding.Unicode.GetBytes("localdomain"));
        Pair(3, Encoding.Unicode.GetBytes("localhost"));
        Pair(7, BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()));
        Pair(0, Array.Empty<byte>());
        byte[] targetInfo = info.ToArray();
        var m = new MemoryStream();
        void Fields(int length, int offset) { m.Write(BitConverter.GetBytes((ushort)length)); m.Write(BitConverter.GetBytes((ushort)length)); m.Write(BitConverter.GetBytes(offset)); }
        m.Write(Signature);
        m.Write(BitConverter.GetBytes(2));
        Fields(target.Length, 56);
        m.Write(BitConverter.GetBytes(flags));
        m.Write(Guid.NewGuid().ToByteArray(), 0, 8);
        m.Write(new byte[8]);
        Fields(targetInfo.Length, 56 + target.Length);
        m.Write(new byte[] { 10, 0, 0x4F, 0x46, 0, 0, 0, 15 });
        m.Write(target);
        m.Write(targetInfo);
        return m.ToArray();
    }

    static byte[] Der(byte tag, byte[] content)
    {
        int n = content.Length;
        byte[] length = n < 0x80 ? new[] { (byte)n } : n < 0x100 ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
        return Concat(new[] { tag }, length, content);
    }

    static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
}
