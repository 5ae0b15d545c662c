using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Writes a small ANSI PST from the published [MS-PST] layout: wVer 14, 32-bit ids and offsets,
    /// 512-byte pages, data blocks encoded with NDB_CRYPT_PERMUTE. It holds the message store, the
    /// name-to-id map, the root folder, "Top of Personal Folders" and under it "Inbox" (two mails,
    /// the second with a recipient and an attachment) and "Contacts" (one contact). One leaf page
    /// each for the node and block B-trees, the first AMap and PMap, then the blocks.
    /// </summary>
    internal sealed class AnsiPstWriter
    {
        internal const uint NID_INBOX = 0x8042, NID_CONTACTS = 0x8062;
        internal const uint NID_MAIL1 = 0x200024, NID_MAIL2 = 0x200044, NID_CONTACT = 0x200064;
        internal static readonly DateTime Sent = new DateTime(2021, 3, 4, 9, 15, 0, DateTimeKind.Utc);
        internal static readonly DateTime Received = Sent.AddMinutes(5);
        internal static readonly byte[] AttachData = Encoding.ASCII.GetBytes("Minutes of the ANSI meeting.\r\n");

        const uint AMAP = 0x4400, PMAP = 0x4600, NBT = 0x4800, BBT = 0x4A00, DATA = 0x4C00;

        /// <summary>mpbbR, the encoding table of the permutation algorithm ([MS-PST] 5.1).</summary>
        static readonly byte[] s_mpbbR = Convert.FromHexString(
            "41361362A8216EBBF416CC047F64E85D1EF2CB2A74C55E35D295479E962D9A884C7D843FDBAC31B6485FF6C4D8398BE7" +
            "233B388EC8C1DF25B120A546604E9CFBAAD35651457C550007C92B9D859B09A08FADB30F63AB894BD7A7155A716642BF" +
            "264A6B98FAEA7753B270052CFD593A867ECE06EB827857C78D43AFB41CD45BCDE2E9274FC3087280CFB0EFF5286DBE30" +
            "4D3492D50E3C2232E5E4F99FC2D10A8112E1EE918376E397E6618A1779A4B7DC907A5C8C02A6CA69DE501A1193B95287" +
            "58FCED1D37491B6AE0293399BD6CD994F340546FF0C673B8D63E6518441FDD6710F10C19ECAE03A1147BA90BFFF8A3C0" +
            "A201F72EBC2468750DFEBA2FB5D0DA3D");

        /// <summary>The CRC table of [MS-PST] 5.3 (reflected 0xEDB88320, seed 0, no final xor).</summary>
        static readonly uint[] s_crc = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        readonly List<(uint bid, byte[] data)> m_blocks = new List<(uint, byte[])>();
        readonly List<uint[]> m_nodes = new List<uint[]>();
        uint m_bidNext = 4;
        bool m_bNamelessAttachment, m_bEmbeddedMessages;

        /// <summary>
        /// Writes the file and returns the file offset of each top-level node's data block, so that
        /// a test can damage one. A nameless attachment has no extension or file name property;
        /// embedded messages are two mail subnodes (type 0x04) of the second mail.
        /// </summary>
        internal static Dictionary<uint, long> Write(string p_strPath, bool p_bNamelessAttachment = false, bool p_bEmbeddedMessages = false)
        {
            AnsiPstWriter objWriter = new AnsiPstWriter { m_bNamelessAttachment = p_bNamelessAttachment, m_bEmbeddedMessages = p_bEmbeddedMessages };
            objWriter.addContents();
            return objWriter.writeFile(p_strPath);
        }

        /// <summary>The store, the name map, the folders with their three tables, and the messages.</summary>
        void addContents()
        {
            byte[] uid = Guid.Parse("3a1f5c2e-8b7d-4e6f-9a0b-1c2d3e4f5a6b").ToByteArray();
            node(0x21, 0, pc((0x0FF90102, uid), (0x3001001E, "Personal Folders"),
                (0x35E00102, new byte[4].Concat(uid).Concat(BitConverter.GetBytes(0x8022)).ToArray())));
            // One numeric name (PSETID_Address 0x8083, Email1Address) and one string name
            // (PS_PUBLIC_STRINGS "Keywords"): prop ids 0x8000 and 0x8001.
            byte[] strs = BitConverter.GetBytes(16).Concat(Encoding.Unicode.GetBytes("Keywords")).ToArray();
            node(0x61, 0, pc((0x00020102, Guid.Parse("00062004-0000-0000-c000-000000000046").ToByteArray()),
                (0x00030102, u32(0x8083, 6 | 0 << 16, 0, 5 | 1 << 16)), (0x00040102, strs)));

            folder(0x122, 0x122, "", "IPF.Note", 0, (0x8022u, "Top of Personal Folders", 0, true));
            folder(0x8022, 0x122, "Top of Personal Folders", "IPF.Note", 0,
                (NID_INBOX, "Inbox", 2, false), (NID_CONTACTS, "Contacts", 1, false));
            folder(NID_INBOX, 0x8022, "Inbox", "IPF.Note", 2);
            folder(NID_CONTACTS, 0x8022, "Contacts", "IPF.Contact", 1);

            node(NID_MAIL1, NID_INBOX, message("IPM.Note", 0x01, (0x0037001E, "Quarterly report"),
                (0x00390040, Sent), (0x0042001E, "Alice Sender"), (0x0064001E, "SMTP"),
                (0x0065001E, "alice@example.com"), (0x0C1A001E, "Alice Sender"), (0x0C1E001E, "SMTP"),
                (0x0C1F001E, "alice@example.com"), (0x0E04001E, "Bob Receiver"), (0x0E060040, Received),
                (0x1000001E, "The figures are in.")), sub(recipients()));
            byte[] attach = m_bNamelessAttachment
                ? pc((0x0E200003, AttachData.Length), (0x37010102, AttachData), (0x37050003, 1), (0x370B0003, -1))
                : pc((0x0E200003, AttachData.Length), (0x37010102, AttachData), (0x3703001E, ".txt"),
                (0x3704001E, "minutes.txt"), (0x37050003, 1), (0x3707001E, "minutes.txt"), (0x370B0003, -1));
            node(NID_MAIL2, NID_INBOX, message("IPM.Note", 0x11, (0x0037001E, "Minutes attached"),
                (0x00390040, Sent), (0x0042001E, "Alice Sender"), (0x0064001E, "SMTP"),
                (0x0065001E, "alice@example.com"), (0x0C1A001E, "Alice Sender"), (0x0C1E001E, "SMTP"),
                (0x0C1F001E, "alice@example.com"), (0x0E04001E, "Bob Receiver"), (0x0E060040, Received),
                (0x1000001E, "Please find the minutes attached.")),
                sub(new (uint, byte[])[] { recipients((1u, "Bob Receiver", "bob@example.com")), (0x671, tc(new uint[] { 0x0E200003,
                    0x3704001E, 0x37050003, 0x370B0003 }, (0x8025, new object[] { AttachData.Length, "minutes.txt",
                    1, -1 }))), (0x8025, attach) }.Concat(!m_bEmbeddedMessages ? new (uint, byte[])[0] : new[] {
                    (0x104u, message("IPM.Note", 0x01, (0x0037001E, "First forwarded"))),
                    (0x124u, message("IPM.Note", 0x01, (0x0037001E, "Second forwarded"))) }).ToArray()));
            node(NID_CONTACT, NID_CONTACTS, message("IPM.Contact", 0x01, (0x0037001E, "Carol Contact"),
                (0x3001001E, "Carol Contact"), (0x3A06001E, "Carol"), (0x3A08001E, "+1 555 0100"),
                (0x3A11001E, "Contact"), (0x3A16001E, "Example Ltd"), (0x8000001E, "carol@example.com"),
                (0x8001101E, new[] { "Friends" })), sub(recipients()));
        }

        /// <summary>A folder: its PC and its hierarchy, contents and FAI contents tables.</summary>
        void folder(uint p_nid, uint p_parent, string p_strName, string p_strClass, int p_iCount,
            params (uint nid, string name, int count, bool subs)[] p_subFolders)
        {
            node(p_nid, p_parent, pc((0x3001001E, p_strName), (0x36020003, p_iCount), (0x36030003, 0),
                (0x360A000B, p_subFolders.Length > 0), (0x3613001E, p_strClass)));
            node(p_nid + 0xB, 0, tc(new uint[] { 0x3001001E, 0x36020003, 0x36030003, 0x360A000B },
                p_subFolders.Select(s => (s.nid, new object[] { s.name, s.count, 0, s.subs })).ToArray()));
            (uint, object[])[] rows = p_nid == NID_INBOX
                ? new[] { (NID_MAIL1, new object[] { "IPM.Note", "Quarterly report" }),
                          (NID_MAIL2, new object[] { "IPM.Note", "Minutes attached" }) }
                : p_nid == NID_CONTACTS ? new[] { (NID_CONTACT, new object[] { "IPM.Contact", "Carol Contact" }) }
                : new (uint, object[])[0];
            node(p_nid + 0xC, 0, tc(new uint[] { 0x001A001E, 0x0037001E }, rows));
            node(p_nid + 0xD, 0, tc(new uint[0]));
        }

        /// <summary>A message PC with the properties every message carries ([MS-PST] 2.4.5.1.1).</summary>
        static byte[] message(string p_strClass, int p_iFlags, params (uint tag, object val)[] p_props)
        {
            return pc(p_props.Concat(new (uint, object)[] { (0x001A001E, p_strClass), (0x0E070003, p_iFlags),
                (0x0E080003, 1024), (0x0E170003, 0), (0x30070040, Sent), (0x30080040, Received),
                (0x300B0102, new byte[16]) }).ToArray());
        }

        /// <summary>The recipient table subnode (0x692) with one row per recipient.</summary>
        static (uint, byte[]) recipients(params (uint nid, string name, string email)[] p_recips)
        {
            return (0x692u, tc(new uint[] { 0x0C150003, 0x3001001E, 0x3002001E, 0x3003001E },
                p_recips.Select(r => (r.nid, new object[] { 1, r.name, "SMTP", r.email })).ToArray()));
        }

        /// <summary>Adds a node whose data block holds p_data, and whose subnode block, if any, p_sub.</summary>
        void node(uint p_nid, uint p_parent, byte[] p_data, byte[] p_sub = null)
        {
            m_nodes.Add(new[] { p_nid, block(p_data, false), p_sub == null ? 0 : block(p_sub, true), p_parent });
        }

        /// <summary>An SLBLOCK (btype 2, level 0) over one data block per subnode.</summary>
        byte[] sub(params (uint nid, byte[] data)[] p_subs)
        {
            IEnumerable<uint> entries = p_subs.OrderBy(s => s.nid).SelectMany(s => new[] { s.nid, block(s.data, false), 0u });
            return new byte[] { 2, 0 }.Concat(BitConverter.GetBytes((ushort)p_subs.Length)).Concat(u32(entries.ToArray())).ToArray();
        }

        /// <summary>Assigns the next block id; data blocks are permutation-encoded, internal ones are not.</summary>
        uint block(byte[] p_data, bool p_bInternal)
        {
            uint bid = m_bidNext | (p_bInternal ? 2u : 0u);
            m_bidNext += 4;
            m_blocks.Add((bid, p_bInternal ? p_data : p_data.Select(b => s_mpbbR[b]).ToArray()));
            return bid;
        }

        /// <summary>A property context: HN (client 0xBC) with a BTH of 2-byte keys and 6-byte entries.</summary>
        static byte[] pc(params (uint tag, object val)[] p_props)
        {
            List<byte[]> allocs = new List<byte[]> { bth(2, 6, 0x40), null };
            allocs[1] = p_props.OrderBy(p => p.tag >> 16).SelectMany(p =>
                BitConverter.GetBytes(p.tag >> 16 | p.tag << 16).Concat(BitConverter.GetBytes(hnid(p.tag, p.val, allocs)))).ToArray();
            return heap(0xBC, allocs);
        }

        /// <summary>
        /// A table context: HN (client 0x7C) with TCINFO, the RowIndex BTH (4-byte row id, 2-byte
        /// row index) and the row matrix in the heap. Rows begin with PidTagLtpRowId and
        /// PidTagLtpRowVer, then 8- and 4-byte cells, then 1-byte cells, then the CEB.
        /// </summary>
        static byte[] tc(uint[] p_tags, params (uint id, object[] vals)[] p_rows)
        {
            uint[] cols = p_tags.Concat(new uint[] { 0x67F20003, 0x67F30003 }).OrderBy(t => t).ToArray();
            Dictionary<uint, int> ib = new Dictionary<uint, int> { [0x67F20003] = 0, [0x67F30003] = 4 };
            int iEnd = 8;
            foreach (uint t in p_tags.Where(t => (ushort)t != 0x0B)) { ib[t] = iEnd; iEnd += (ushort)t == 0x40 ? 8 : 4; }
            int iEnd4 = iEnd;
            foreach (uint t in p_tags.Where(t => (ushort)t == 0x0B)) ib[t] = iEnd++;
            int iRow = iEnd + (cols.Length + 7) / 8;

            List<byte[]> allocs = new List<byte[]> { null, bth(4, 2, p_rows.Length > 0 ? 0x80u : 0) };
            if (p_rows.Length > 0) allocs.AddRange(new byte[][] { null, null });
            byte[] matrix = new byte[iRow * p_rows.Length];
            for (int r = 0; r < p_rows.Length; r++)
            {
                BitConverter.TryWriteBytes(matrix.AsSpan(r * iRow), p_rows[r].id);
                for (int c = 0; c < p_tags.Length; c++)
                {
                    uint t = p_tags[c];
                    object v = p_rows[r].vals[c];
                    byte[] cell = (ushort)t == 0x40 ? val(t, v) : (ushort)t == 0x0B ? new[] { (byte)((bool)v ? 1 : 0) }
                        : BitConverter.GetBytes(hnid(t, v, allocs));
                    cell.CopyTo(matrix, r * iRow + ib[t]);
                }
                for (int b = 0; b < cols.Length; b++) matrix[r * iRow + iEnd + b / 8] |= (byte)(0x80 >> b % 8);
            }
            if (p_rows.Length > 0)
            {
                allocs[2] = matrix;
                allocs[3] = p_rows.Select((row, i) => (row.id, i)).OrderBy(x => x.id)
                    .SelectMany(x => BitConverter.GetBytes(x.id).Concat(BitConverter.GetBytes((ushort)x.i))).ToArray();
            }
            // iBit: 0 and 1 for the row id and version, then the other columns in tag order.
            List<uint> bits = new List<uint> { 0x67F20003, 0x67F30003 };
            bits.AddRange(p_tags.OrderBy(t => t));
            allocs[0] = new byte[] { 0x7C, (byte)cols.Length }.Concat(new[] { iEnd4, iEnd4, iEnd, iRow }
                .SelectMany(x => BitConverter.GetBytes((ushort)x))).Concat(u32(0x40, p_rows.Length > 0 ? 0x60u : 0, 0))
                .Concat(cols.SelectMany(t => BitConverter.GetBytes(t).Concat(BitConverter.GetBytes((ushort)ib[t]))
                    .Concat(new[] { (byte)((ushort)t == 0x40 ? 8 : (ushort)t == 0x0B ? 1 : 4), (byte)bits.IndexOf(t) })))
                .ToArray();
            return heap(0x7C, allocs);
        }

        /// <summary>A BTHHEADER (bType 0xB5, no index levels).</summary>
        static byte[] bth(byte p_cbKey, byte p_cbEnt, uint p_hidRoot)
        {
            return new byte[] { 0xB5, p_cbKey, p_cbEnt, 0 }.Concat(BitConverter.GetBytes(p_hidRoot)).ToArray();
        }

        /// <summary>
        /// The 4-byte value of a PC record or TC cell: 4-byte types inline, others allocated in the
        /// heap and referred to by their HID (hidIndex = allocation number, block 0).
        /// </summary>
        static uint hnid(uint p_tag, object p_val, List<byte[]> p_allocs)
        {
            switch ((ushort)p_tag)
            {
                case 0x03: return (uint)(int)p_val;
                case 0x0B: return (bool)p_val ? 1u : 0u;
            }
            p_allocs.Add(val(p_tag, p_val));
            return (uint)p_allocs.Count << 5;
        }

        /// <summary>The stored bytes of a value: PtypString8 in Latin-1, FILETIME, binary, MV string8.</summary>
        static byte[] val(uint p_tag, object p_val)
        {
            switch ((ushort)p_tag)
            {
                case 0x1E: return Encoding.Latin1.GetBytes((string)p_val);
                case 0x40: return BitConverter.GetBytes(((DateTime)p_val).ToFileTimeUtc());
                case 0x101E:
                    string[] items = (string[])p_val;
                    List<byte> data = new List<byte>(BitConverter.GetBytes(items.Length));
                    int iOff = 4 + 4 * items.Length;
                    foreach (string s in items) { data.AddRange(BitConverter.GetBytes(iOff)); iOff += s.Length; }
                    foreach (string s in items) data.AddRange(Encoding.Latin1.GetBytes(s));
                    return data.ToArray();
                default: return (byte[])p_val;
            }
        }

        /// <summary>
        /// A heap-on-node in one block: HNHDR (hidUserRoot 0x20), the allocations, then the
        /// HNPAGEMAP on a 2-byte boundary.
        /// </summary>
        static byte[] heap(byte p_bClientSig, List<byte[]> p_allocs)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((ushort)0); w.Write((byte)0xEC); w.Write(p_bClientSig); w.Write(0x20); w.Write(0);
            List<ushort> offs = new List<ushort>();
            foreach (byte[] a in p_allocs) { offs.Add((ushort)ms.Position); w.Write(a); }
            offs.Add((ushort)ms.Position);
            if (ms.Position % 2 == 1) w.Write((byte)0);
            ushort ibHnpm = (ushort)ms.Position;
            w.Write((ushort)p_allocs.Count); w.Write((ushort)0);
            foreach (ushort o in offs) w.Write(o);
            byte[] bytes = ms.ToArray();
            BitConverter.TryWriteBytes(bytes.AsSpan(0), ibHnpm);
            return bytes;
        }

        /// <summary>
        /// Lays the blocks out from 0x4C00 on 64-byte boundaries and writes the header, the AMap
        /// and PMap, the NBT and BBT leaf pages and the blocks with their trailers.
        /// </summary>
        Dictionary<uint, long> writeFile(string p_strPath)
        {
            Dictionary<uint, uint> offsets = new Dictionary<uint, uint>();
            uint ib = DATA;
            foreach ((uint bid, byte[] data) in m_blocks) { offsets[bid] = ib; ib += (uint)(data.Length + 12 + 63) & ~63u; }
            byte[] file = new byte[ib];

            foreach ((uint bid, byte[] data) in m_blocks)
            {
                uint o = offsets[bid];
                data.CopyTo(file, o);
                int t = (int)(o + ((data.Length + 12 + 63) & ~63) - 12);
                put(file, t, (ushort)data.Length, sig(o, bid)); put(file, t + 4, bid, crc(file, (int)o, data.Length));
            }

            // AMap bits (after the 4-byte dwPadding): every 64 bytes from the AMap to the end is in use.
            int iSlots = (int)(ib - AMAP) / 64;
            for (int s = 0; s < iSlots; s++) file[AMAP + 4 + s / 8] |= (byte)(0x80 >> s % 8);
            for (int s = 0; s < 496; s++) file[PMAP + 4 + s] = 0xFF;
            page(file, AMAP, 0x84, AMAP);
            page(file, PMAP, 0x83, PMAP);

            List<uint[]> nodes = m_nodes.OrderBy(n => n[0]).ToList();
            for (int i = 0; i < nodes.Count; i++) put(file, (int)NBT + 16 * i, nodes[i]);
            btPage(file, NBT, 0x81, 1, nodes.Count, 31, 16);
            List<(uint bid, byte[] data)> blocks = m_blocks.OrderBy(b => b.bid).ToList();
            for (int i = 0; i < blocks.Count; i++)
                put(file, (int)BBT + 12 * i, blocks[i].bid, offsets[blocks[i].bid], (uint)(blocks[i].data.Length | 2 << 16));
            btPage(file, BBT, 0x80, 2, blocks.Count, 41, 12);

            // HEADER (ANSI): magic, version 14, counters, rgnid, ROOT, rgbFM/rgbFP, sentinel, crypt.
            Encoding.ASCII.GetBytes("!BDNxxxxSM").CopyTo(file, 0);
            put(file, 10, (ushort)14, (ushort)19); file[14] = 1; file[15] = 1;
            put(file, 24, m_bidNext, 3u, 1u);
            for (uint t = 0; t < 32; t++)
                put(file, 36 + 4 * (int)t, (t == 2 ? 0x403u : t == 3 ? 0x4000u : t == 4 ? 0x10003u : t == 8 ? 0x8000u : 0x400u) << 5 | t);
            put(file, 168, ib, AMAP, (uint)(496 * 8 - iSlots) * 64, 0u, 1u, NBT, 2u, BBT);
            file[200] = 2;
            for (int i = 204; i < 460; i++) file[i] = 0xFF;
            file[460] = 0x80; file[461] = 1;
            put(file, 4, crc(file, 8, 471));

            Dictionary<uint, long> nodeOffsets = m_nodes.ToDictionary(n => n[0], n => (long)offsets[n[1]]);
            File.WriteAllBytes(p_strPath, file);
            return nodeOffsets;
        }

        /// <summary>A B-tree page: cEnt, cEntMax, cbEnt, cLevel 0 at 496, then the page trailer.</summary>
        static void btPage(byte[] p_file, uint p_ib, byte p_ptype, uint p_bid, int p_cEnt, byte p_cEntMax, byte p_cbEnt)
        {
            p_file[p_ib + 496] = (byte)p_cEnt; p_file[p_ib + 497] = p_cEntMax; p_file[p_ib + 498] = p_cbEnt;
            page(p_file, p_ib, p_ptype, p_bid);
        }

        /// <summary>PAGETRAILER (ANSI): ptype, ptypeRepeat, wSig (0 for map pages), bid, dwCRC of 500 bytes.</summary>
        static void page(byte[] p_file, uint p_ib, byte p_ptype, uint p_bid)
        {
            p_file[p_ib + 500] = p_ptype; p_file[p_ib + 501] = p_ptype;
            put(p_file, (int)p_ib + 502, p_ptype < 0x82 ? sig(p_ib, p_bid) : (ushort)0);
            put(p_file, (int)p_ib + 504, p_bid, crc(p_file, (int)p_ib, 500));
        }

        /// <summary>ComputeSig of [MS-PST] 5.5.</summary>
        static ushort sig(uint p_ib, uint p_bid) { uint x = p_ib ^ p_bid; return (ushort)(x >> 16 ^ x); }

        static uint crc(byte[] p_data, int p_iStart, int p_iCount)
        {
            uint c = 0;
            for (int i = p_iStart; i < p_iStart + p_iCount; i++) c = s_crc[(c ^ p_data[i]) & 0xFF] ^ c >> 8;
            return c;
        }

        static byte[] u32(params uint[] p_values) { return p_values.SelectMany(BitConverter.GetBytes).ToArray(); }

        static void put(byte[] p_file, int p_iAt, params uint[] p_values) { u32(p_values).CopyTo(p_file, p_iAt); }

        static void put(byte[] p_file, int p_iAt, params ushort[] p_values)
        {
            p_values.SelectMany(BitConverter.GetBytes).ToArray().CopyTo(p_file, p_iAt);
        }
    }
}
