/*
 * Turns recovered message data held in DataTable rows into item objects, and unpacks a compressed
 * or raw byte body into a string. The row constructor of the abstract message base reads the class
 * and subject, then passes the attachment table to readAttachments and the recipient table to
 * readRecipients. readAttachments builds one Attachment per row and readRecipients builds one
 * DistListEntry per row. Attachment rows name their columns as a property tag and a type joined by
 * a comma, and the Attachment constructor maps each known tag onto a field. Failures are swallowed
 * column by column, so a bad value leaves that field at the default set by initialize.
 */
using System;
using System.Data;
using System.Collections;
using System.Linq;
using System.Text;
using TORTEZA.SysMessagingItems;
namespace TORTEZA.SysMessagingItems
{
	/// <summary>
	/// Abstract base: only subclasses construct it, through one of the two protected constructors.
	/// </summary>
	[Serializable()]
	public abstract class GenericMessageItem
	{
		/// <summary>
		/// Returns true when the header names one of two known type values and the body converts;
		/// p_StrValue then holds the text, otherwise it stays null and the result is false. Any
		/// exception, such as a buffer shorter than its header, a negative size field or a read
		/// past the buffer's end, lands in the outer catch and yields false.
		/// </summary>
		internal static bool LzfuDecoderVersion2(byte[] p_InBufferArr, out string p_StrValue)
		{
			p_StrValue = null;
			bool retVal = false;
			try
			{
				// Preset text for the sliding window, so back-references in the first commands can
				// point into it before any output has been written.
				string strTemplate = "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript \\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\n\r\\par \\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx";
				System.IO.MemoryStream streamInWindows = new System.IO.MemoryStream(p_InBufferArr);
				System.IO.BinaryReader binaryReaderInWindows = new System.IO.BinaryReader(streamInWindows);
				// The header is four little-endian 32-bit integers read in order by BinaryReader;
				// the body starts at byte 16.
				int compressedSize = binaryReaderInWindows.ReadInt32();
				int decompressedSize = binaryReaderInWindows.ReadInt32();
				int compressionType = binaryReaderInWindows.ReadInt32();
				int crc = binaryReaderInWindows.ReadInt32();
				// This type value selects the LZ decoding path; the other known value below is
				// treated as an uncompressed body.
				if (compressionType == 0x75465a4c)
				{
					// Each two-byte command yields at most 17 bytes, so the input bounds the output.
					int maxDecompressedSize = (int)Math.Min(int.MaxValue, ((long)p_InBufferArr.Length - 16) * 17 / 2);
					// Example: a 36-byte buffer bounds output at (36 - 16) * 17 / 2 = 170 bytes,
					// so a header claiming 100000 still gets a 170-byte array.
					byte[] decompressed = new byte[Math.Min(decompressedSize, maxDecompressedSize)];
					int decompressedCurrent = 0;
					// 4096-byte ring buffer of recent output; command offsets index into it, and
					// every byte produced is also written here so that later commands can copy it.
					byte[] WINDOW = new byte[4096];
					try
					{
						byte[] iniBuffer = UTF8Encoding.UTF8.GetBytes(strTemplate);
						Array.Copy(iniBuffer, 0, WINDOW, 0, strTemplate.Length);
					}
					catch (Exception exp)
					{
					}
					// Writing resumes right after the template in the window; reading starts right
					// after the 16-byte header.
					int write_cursor = strTemplate.Length;
					int read_cursor = 16;
					// Stops when fewer than three input bytes remain or the output is full; if the
					// input ends first, the unfilled tail of decompressed stays zero.
					while (read_cursor < p_InBufferArr.Length - 2 && decompressedCurrent < decompressed.Length)
					{
						// One flag byte governs the next eight tokens, read from the lowest bit
						// upward: a set bit means a two-byte back-reference, a clear bit one
						// literal byte.
						int flags = (p_InBufferArr[read_cursor++]) & 0xff;
						for (int i = 0; i < 8 && decompressedCurrent < decompressed.Length; i++)
						{
							bool isCommand = ((flags & 1) == 1);
							flags >>= 1;
							if (isCommand)
							{
								int b1, b2;
								b1 = (p_InBufferArr[read_cursor++]) & 0xff;
								b2 = (p_InBufferArr[read_cursor++]) & 0xff;
								// A command packs a 12-bit window offset and a 4-bit length plus
								// two; for b1 = 0x12 and b2 = 0x34, offset = 0x123 = 291 and
								// length = 4 + 2 = 6 bytes.
								int offset = (b1 << 4) | (b2 >> 4); int length = (b2 & 0xf) + 2;
								try
								{
									int copy_source = offset;
									// Both cursors wrap at 4096, and because each copied byte is
									// written back into the window, a source that overlaps the
									// write cursor repeats bytes it has just produced.
									for (int j = 0; j < length && decompressedCurrent < decompressed.Length; j++)
									{
										decompressed[decompressedCurrent++] = WINDOW[copy_source];
										WINDOW[write_cursor] = WINDOW[copy_source];
										write_cursor++; write_cursor %= 4096;
										copy_source++; copy_source %= 4096;
									}
								}
								catch (Exception exp)
								{
								}
							}
							else
							{
								// A literal byte goes both to the window and to the output.
								WINDOW[write_cursor++] = p_InBufferArr[read_cursor];
								write_cursor %= 4096;
								decompressed[decompressedCurrent++] = p_InBufferArr[read_cursor++];
							}
						}
					}
					// The whole array is decoded, so its length, not decompressedCurrent, sets how
					// many bytes become text.
					p_StrValue = System.Text.Encoding.UTF8.GetString(decompressed);
					retVal = true;
				}
				else if (compressionType == 0x414c454d)
				{
					// Everything after the 16-byte header is decoded as UTF-8 without consulting
					// the size fields.
					byte[] decompressed = new byte[p_InBufferArr.Length - 16];
					Array.Copy(p_InBufferArr, 16, decompressed, 0, p_InBufferArr.Length - 16);
					p_StrValue = System.Text.Encoding.UTF8.GetString(decompressed);
					retVal = true;
				}
			}
			catch (Exception)
			{
			}
			return retVal;
		}
		/// <summary>
		/// Message id and the attachment and recipient tables as given to the row constructor; the
		/// parameterless constructor leaves them unset.
		/// </summary>
		protected long m_msgID;
		protected DataTable m_msgAttachments;
		protected DataTable m_msgRecipients;
		protected string m_IPMClass;
		protected bool m_IsDeleted;
		protected ArrayList m_Attachments;
		protected ArrayList m_Recipients;
		public string IPMClass
		{
			get
			{
				return this.m_IPMClass;
			}
			set
			{
				this.m_IPMClass = value;
			}
		}
		public bool IsDeleted
		{
			get
			{
				return this.m_IsDeleted;
			}
			set
			{
				this.m_IsDeleted = value;
			}
		}
		/// <summary>
		/// Null until readAttachments keeps at least one attachment.
		/// </summary>
		public ArrayList Attachments
		{
			get
			{
				return this.m_Attachments;
			}
			set
			{
				this.m_Attachments = value;
			}
		}
		/// <summary>
		/// Null until readRecipients sees at least one row; each element is a DistListEntry.
		/// </summary>
		public ArrayList Recipients
		{
			get
			{
				return this.m_Recipients;
			}
			set
			{
				this.m_Recipients = value;
			}
		}
		public IPMClassType m_objIPMClassType;
		public int _Reserved4;
		public int _Reserved5;
		public bool AlternateRecipientAllowed { get; set; }
		public bool AutoForwarded { get; set; }
		public string BCC { get; set; }
		public string BillingInformation { get; set; }
		public string Body { get; set; }
		public string Categories { get; set; }
		public string CC { get; set; }
		public string Companies { get; set; }
		public string Contacts { get; set; }
		public string ConversationIndex { get; set; }
		public string ConversationTopic { get; set; }
		public DateTime CreationTime { get; set; }
		public DateTime DeferredDeliveryTime { get; set; }
		public bool DeleteAfterSubmit { get; set; }
		public bool DownloadPictures { get; set; }
		public string EntryID { get; set; }
		public DateTime ExpiryTime { get; set; }
		public DateTime FlagDueBy { get; set; }
		public int FlagIcon { get; set; }
		public string FlagRequest { get; set; }
		public int Flags { get; set; }
		public bool HidePaperClip { get; set; }
		public string HTMLBody { get; set; }
		public int InternetCodepage { get; set; }
		public DateTime LastModificationTime { get; set; }
		public string Mileage { get; set; }
		public bool Modified { get; set; }
		public bool NoAging { get; set; }
		public bool OriginatorDeliveryReportRequested { get; set; }
		public int OutlookInternalVersion { get; set; }
		public string OutlookVersion { get; set; }
		public bool ReadReceiptRequested { get; set; }
		public string ReceivedByEntryID { get; set; }
		public string ReceivedByName { get; set; }
		public string ReceivedOnBehalfOfEntryID { get; set; }
		public string ReceivedOnBehalfOfName { get; set; }
		public bool RecipientReassignmentProhibited { get; set; }
		public bool ReminderOverrideDefault { get; set; }
		public bool ReminderPlaySound { get; set; }
		public bool ReminderSet { get; set; }
		public string ReminderSoundFile { get; set; }
		public DateTime ReminderTime { get; set; }
		public string ReplyRecipientNames { get; set; }
		public string RTFBody { get; set; }
		public string SenderEmailAddress { get; set; }
		public string SenderEmailType { get; set; }
		public string SenderEntryID { get; set; }
		public string SenderName { get; set; }
		public DateTime SentOn { get; set; }
		public string SentOnBehalfOfEmailAddress { get; set; }
		public string SentOnBehalfOfEmailType { get; set; }
		public string SentOnBehalfOfEntryID { get; set; }
		public string SentOnBehalfOfName { get; set; }
		public int Size { get; set; }
		public string Subject { get; set; }
		/// <summary>
		/// Null on a mail, whose mapper leaves it unknown.
		/// </summary>
		public bool? Submitted { get; set; }
		public string To { get; set; }
		public bool UnRead { get; set; }
		public string VotingOptions { get; set; }
		public string VotingResponse { get; set; }
		/// <summary>
		/// Leaves every field at its default, for callers that fill the properties themselves.
		/// </summary>
		protected GenericMessageItem()
		{
		}
		/// <summary>
		/// Builds the item straight from a recovered row, for readers not made by the factory: the
		/// node id, the class and subject from the row's "IPM Class" and "Email Subject" columns
		/// (leading control characters of the subject dropped, as the mappers do), and the
		/// attachments and recipients from their tables. Everything else is left to the mappers.
		/// </summary>
		protected GenericMessageItem(long p_lMsgID, DataRow p_objRow, DataTable p_Attachments, DataTable p_Recipients)
		{
			m_msgID = p_lMsgID;
			m_msgAttachments = p_Attachments;
			m_msgRecipients = p_Recipients;
			// A missing column leaves the class or subject null; a non-string class value also
			// gives null through the as cast.
			if (p_objRow.Table.Columns.Contains("IPM Class"))
				m_IPMClass = p_objRow["IPM Class"] as string;
			if (p_objRow.Table.Columns.Contains("Email Subject") && p_objRow["Email Subject"] is string)
				Subject = string.Concat(((string) p_objRow["Email Subject"]).SkipWhile(char.IsControl));
			// Either table may be null or empty, which leaves the matching list null.
			readAttachments(p_Attachments);
			readRecipients(p_Recipients);
		}
		/// <summary>
		/// Returns false for a null or empty table, true otherwise even when no row is kept. The
		/// list is created on the first row and never cleared here, so a second call appends to it.
		/// </summary>
		protected bool readAttachments(DataTable p_Attachments)
		{
			if (p_Attachments == null || p_Attachments.Rows.Count == 0)
				return false;
			
			foreach (DataRow row in p_Attachments.Rows)
			{
				// Each row becomes an Attachment through its row constructor; one with neither
				// data bytes nor an embedded message object is dropped.
				Attachment m_Attachment = new Attachment(row);
				if (m_Attachments == null)
					m_Attachments = new ArrayList();
				
				if (m_Attachment.AsArray != null || null != m_Attachment.EmbeddedMessage)
					m_Attachments.Add(m_Attachment);
			}
			return true;
		}
		/// <summary>
		/// Returns false for a null or empty table; otherwise replaces the recipient list and adds
		/// one entry for every row, whatever columns it has.
		/// </summary>
		protected bool readRecipients(DataTable p_Recipients)
		{
			if (p_Recipients == null || p_Recipients.Rows.Count == 0)
				return false;
			
			m_Recipients = new ArrayList();
			
			foreach (System.Data.DataRow row in p_Recipients.Rows)
			{
				
				DistListEntry recipient = new DistListEntry();
				// Each column is copied only when present and not DBNull; the cast throws for any
				// value that is not a string, and nothing here catches it, so the exception leaves
				// the row constructor too.
				if (row.Table.Columns.Contains("3001") && null != row["3001"] && System.DBNull.Value != row["3001"])
					recipient.Name = (string) row["3001"];
				if (row.Table.Columns.Contains("5FFD") && null != row["5FFD"] && System.DBNull.Value != row["5FFD"])
					recipient.flags = (string) row["5FFD"];
				if (row.Table.Columns.Contains("3002") && null != row["3002"] && System.DBNull.Value != row["3002"])
					recipient.Type = (string) row["3002"];
				if (row.Table.Columns.Contains("3003") && null != row["3003"] && System.DBNull.Value != row["3003"])
					recipient.EmailID = (string) row["3003"];
				if (row.Table.Columns.Contains("FFF") && null != row["FFF"] && System.DBNull.Value != row["FFF"])
					recipient.EntryID = (string) row["FFF"];
				
				m_Recipients.Add(recipient);
			}
			return true;
		}
	} //GenericMessageItem
	
	[Serializable()]
	public class Attachment
	{
		/// <summary>
		/// Removes leading control characters: for "\t\tAb", current reaches 2, the two letters
		/// shift to the front and a 2-character string is returned. An all-control string yields an
		/// empty string, and null comes back as null.
		/// </summary>
		internal string TrimString(string p_strToTrim)
		{
			int current = 0;
			char[] charArr = null;
			try
			{
				if (p_strToTrim != null)
				{
					charArr = p_strToTrim.ToCharArray();
					while (current < charArr.Length)
					{
						if (!char.IsControl(charArr[current]))
						{
							break;
						}
						current++;
					}
					if (current < charArr.Length)
						Array.Copy(charArr, current, charArr, 0, charArr.Length - current);
					return new string(charArr, 0, charArr.Length - current);
				}
				else
					return p_strToTrim;
			}
			catch (Exception exp)
			{ }
			return p_strToTrim;
		}
		/// <summary>
		/// Object stored for an embedded item; its runtime type follows m_iEmbeddedMessageType,
		/// which is set from the same row.
		/// </summary>
		private object m_EmbeddedMessage;
		private int m_iEmbeddedMessageType;
		private int m_FileSize;
		private int m_Position;
		private int m_Type;
		private int m_attachmentNo;
		private int m_MIMESeq;
		private int m_AttachmentLinkID;
		private bool m_Hidden;
		private bool m_AttachmentContactPhoto;
		private bool m_bEmbedded; //< whether the attachment is embedded or not
		private bool m_bOLEObject;
		private byte[] m_Data;
		private string m_DisplayName;
		private string m_FileName;
		private string m_FileNameLong;
		private string m_MIMEEncoding;
		private string m_PathName;
		private string m_PathNameLong;
		private string m_ContentID;
		private string m_ContentBase;
		private string m_ContentLocation;
		private string m_Extension;
		private byte[] m_AdditionalInfo;
		private DateTime m_CreationTime;
		private DateTime m_LastModificationTime;
		private DateTime m_ExceptionEndTime;
		private DateTime m_ExceptionStartTime;
		private long m_Flags;
		public object EmbeddedMessage
		{
			get
			{
				return m_EmbeddedMessage;
			}
			set
			{
				m_EmbeddedMessage = value;
			}
		}
		public int EmbeddedMessageType
		{
			get
			{
				return m_iEmbeddedMessageType;
			}
			set
			{
				m_iEmbeddedMessageType = value;
			}
		}
		public int AttachmentNo
		{
			get
			{
				return this.m_attachmentNo;
			}
			set
			{
				this.m_attachmentNo = value;
			}
		}
		public int MIMESeq
		{
			get
			{
				return this.m_MIMESeq;
			}
			set
			{
				this.m_MIMESeq = value;
			}
		}
		public string MIMEEncoding
		{
			get
			{
				return this.m_MIMEEncoding;
			}
			set
			{
				this.m_MIMEEncoding = value;
			}
		}
		public string AsText
		{
			get
			{
				// Each stored byte is read as one ISO-8859-1 character, re-encoded to UTF-8 and
				// decoded, so byte 0xE9 becomes 'é'.
				System.Text.UTF8Encoding utf8Encoding = new System.Text.UTF8Encoding();
				return utf8Encoding.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, this.m_Data));
			}
			set
			{
				// Stores ASCII bytes, so characters above 127 become '?' and do not round-trip
				// through the getter.
				this.m_Data = System.Text.Encoding.ASCII.GetBytes(value);
			}
		}
		/// <summary>
		/// Shares m_Data with AsText; readAttachments keeps an attachment only when this or
		/// EmbeddedMessage is non-null.
		/// </summary>
		public byte[] AsArray
		{
			get
			{
				return this.m_Data;
			}
			set
			{
				this.m_Data = value;
			}
		}
		public DateTime CreationTime
		{
			get
			{
				return this.m_CreationTime;
			}
			set
			{
				this.m_CreationTime = value;
			}
		}
		public string DisplayName
		{
			get
			{
				return this.m_DisplayName;
			}
			set
			{
				this.m_DisplayName = value;
			}
		}
		public string FileName
		{
			get
			{
				return this.m_FileName;
			}
			set
			{
				this.m_FileName = value;
			}
		}
		public string ContentID
		{
			get
			{
				return this.m_ContentID;
			}
			set
			{
				this.m_ContentID = value;
			}
		}
		public int FileSize
		{
			get
			{
				return this.m_FileSize;
			}
			set
			{
				this.m_FileSize = value;
			}
		}
		public int AttachmentLinkID
		{
			get
			{
				return this.m_AttachmentLinkID;
			}
			set
			{
				this.m_AttachmentLinkID = value;
			}
		}
		public bool Hidden
		{
			get
			{
				return this.m_Hidden;
			}
			set
			{
				this.m_Hidden = value;
			}
		}
		public bool AttachmentContactPhoto
		{
			get
			{
				return this.m_AttachmentContactPhoto;
			}
			set
			{
				this.m_AttachmentContactPhoto = value;
			}
		}
		public bool IsEmbedded
		{
			get
			{
				return this.m_bEmbedded;
			}
			set
			{
				this.m_bEmbedded = value;
			}
		}
		public bool IsOLEObject
		{
			get
			{
				return this.m_bOLEObject;
			}
			set
			{
				this.m_bOLEObject = value;
			}
		}
		public DateTime LastModificationTime
		{
			get
			{
				return this.m_LastModificationTime;
			}
			set
			{
				this.m_LastModificationTime = value;
			}
		}
		public string PathName
		{
			get
			{
				return this.m_PathName;
			}
			set
			{
				this.m_PathName = value;
			}
		}
		public int Position
		{
			get
			{
				return this.m_Position;
			}
			set
			{
				this.m_Position = value;
			}
		}
		public int Type
		{
			get
			{
				return this.m_Type;
			}
			set
			{
				this.m_Type = value;
			}
		}
		public string FileNameLong
		{
			get
			{
				return m_FileNameLong;
			}
			set
			{
				m_FileNameLong = value;
			}
		}
		public string PathNameLong
		{
			get
			{
				return m_PathNameLong;
			}
			set
			{
				m_PathNameLong = value;
			}
		}
		public string ContentBase
		{
			get
			{
				return m_ContentBase;
			}
			set
			{
				m_ContentBase = value;
			}
		}
		public string ContentLocation
		{
			get
			{
				return m_ContentLocation;
			}
			set
			{
				m_ContentLocation = value;
			}
		}
		public string Extension
		{
			get
			{
				return m_Extension;
			}
			set
			{
				m_Extension = value;
			}
		}
		public byte[] AdditionalInfo
		{
			get
			{
				return m_AdditionalInfo;
			}
			set
			{
				m_AdditionalInfo = value;
			}
		}
		public DateTime ExceptionEndTime
		{
			get
			{
				return m_ExceptionEndTime;
			}
			set
			{
				m_ExceptionEndTime = value;
			}
		}
		public DateTime ExceptionStartTime
		{
			get
			{
				return m_ExceptionStartTime;
			}
			set
			{
				m_ExceptionStartTime = value;
			}
		}
		public long Flags
		{
			get
			{
				return m_Flags;
			}
			set
			{
				m_Flags = value;
			}
		}
		public AttachmentID Attachment_ID { get; set; }
		/// <summary>
		/// Every field starts at the defaults from initialize.
		/// </summary>
		public Attachment()
		{
			initialize();
		}
		/// <summary>
		/// Fills the fields from one attachment row whose column names are "tag,type", such as
		/// "3701,0102". Tags are matched as written: some in both hex cases, some in one only.
		/// </summary>
		internal Attachment(System.Data.DataRow p_attach)
		{
			initialize();
			
			foreach (System.Data.DataColumn column in p_attach.Table.Columns)
			{
				string key = column.ColumnName;
				string[] mapiValueArr = null;
				string mapiPropTag = null;
				string mapiPropType = null;
				
				// DBNull cells are skipped, so the field keeps its default.
				if (p_attach[key] == System.DBNull.Value)
					continue;
				
				// Each column has its own try, so a failing parse or cast drops that one column
				// and the rest still load.
				try
				{
					// A name without a comma throws at the second element and is skipped, so the
					// Embedded cases match only names with a type part, such as
					// "EmbeddedMessageObj,object".
					mapiValueArr = key.Split(new[] { ',' });
					mapiPropTag = mapiValueArr[0];
					mapiPropType = mapiValueArr[1];
					switch (mapiPropTag)
					{
						case "0e20":
						case "0E20":
							// Numeric and date cells are expected as strings and are parsed with
							// the current culture.
							m_FileSize = int.Parse((string) p_attach[column]);
							break;
						
						case "0e21":
						case "0E21":
							m_attachmentNo = int.Parse((string) p_attach[column]);
							break;
						
						case "3001":
							m_DisplayName = (string) p_attach[column];
							break;
						
						case "3007":
							m_CreationTime = DateTime.Parse((string) p_attach[column]);
							break;
						
						case "3008":
							m_LastModificationTime = DateTime.Parse((string) p_attach[column]);
							break;
						
						case "3701":
							// The type part decides the data form: 0102 is cast to bytes and
							// marked not OLE, 000d is cast to bytes and marked OLE, and the four
							// string type spellings are stored as ASCII bytes. Any other type
							// leaves m_Data unchanged.
							if (mapiPropType == "0102")
							{
								this.IsOLEObject = false;
							}
							else if (mapiPropType == "000d")
								this.IsOLEObject = true;
							if (mapiPropType == "0102" || mapiPropType == "000d")
								m_Data = (byte[]) p_attach[column];
							else if (mapiPropType == "001f" || mapiPropType == "001F" || mapiPropType == "001e" || mapiPropType == "001E")
								m_Data = System.Text.Encoding.ASCII.GetBytes((string) p_attach[column]);
							break;
						
						case "3703":
							m_Extension = (string) p_attach[column];
							break;
						
						case "3704":
							// Both 3704 and 3707 write m_FileName, so whichever column comes later
							// in the table wins; 3707 also sets the long name.
							m_FileName = (string) p_attach[column];
							break;
						
						case "3705":
							m_Type = int.Parse((string) p_attach[column]);
							break;
						
						case "3707":
							m_FileName = (string) p_attach[column];
							m_FileNameLong = (string) p_attach[column];
							break;
						
						case "370b":
						case "370B":
							m_Position = int.Parse((string) p_attach[column]);
							break;
						
						case "370d":
						case "370D":
							m_PathNameLong = (string) p_attach[column];
							break;
						
						case "370e":
						case "370E":
							m_MIMEEncoding = (string) p_attach[column];
							break;
						
						case "370f":
						case "370F":
							m_AdditionalInfo = (byte[]) p_attach[column];
							break;
						
						case "3710":
							m_MIMESeq = int.Parse((string) p_attach[column]);
							break;
						
						case "3711":
							m_ContentBase = (string)p_attach[column];
							break;
						
						case "3712":
							m_ContentID = (string) p_attach[column];
							break;
						
						case "3713":
							m_ContentLocation = (string)p_attach[column];
							break;
						
						case "3714":
							// Any nonzero number counts as hidden; the 7ffe column read after the
							// loop can still override this.
							this.m_Hidden = int.Parse((string) p_attach[column]) == 0 ? false : true;
							break;
						
						case "7ffa":
						case "7FFA":
							m_AttachmentLinkID = int.Parse((string) p_attach[column]);
							break;
						
						case "7ffb":
						case "7FFB":
							m_ExceptionStartTime = DateTime.Parse((string)p_attach[column]);
							break;
						
						case "7ffc":
						case "7FFC":
							m_ExceptionEndTime = DateTime.Parse((string) p_attach[column]);
							break;
						
						case "7ffd":
						case "7FFD":
							m_Flags = long.Parse((string) p_attach[column]);
							break;
						
						case "7fff":
						case "7FFF":
							this.m_AttachmentContactPhoto = int.Parse((string) p_attach[column]) == 0 ? false : true;
							break;
						
						case "Embedded":
							this.m_bEmbedded = (bool)p_attach[column];
							break;
						
						case "EmbeddedMessageType":
							m_iEmbeddedMessageType = (int)p_attach[column];
							break;
						
						case "EmbeddedMessageObj":
							m_EmbeddedMessage = p_attach[column];
							break;
						
						default:
							break;
					}
				}
				catch (Exception exp)
				{ }
			}
			
			// Runs after the loop, so it sees m_iEmbeddedMessageType whatever the column order. An
			// exception here, such as a non-numeric flag or a failed cast, abandons the rest of
			// this block but not the display-name step after it.
			try
			{
				// The lower-case spelling is tried first, and the upper-case one only when the
				// lower-case column is absent or empty; either one overrides the value from 3714.
				string tblKey = "7ffe,000b";
				if (p_attach.Table.Columns.Contains(tblKey) && null != p_attach[tblKey]
				    && p_attach[tblKey] != DBNull.Value)
				{
					this.m_Hidden = (int.Parse((string) p_attach[tblKey]) == 0 ? false : true);
				}
				else
				{
					tblKey = "7FFE,000B";
					if (p_attach.Table.Columns.Contains(tblKey) && null != p_attach[tblKey] && p_attach[tblKey] != DBNull.Value)
					{
						this.m_Hidden = (int.Parse((string) p_attach[tblKey]) == 0 ? false : true);
					}
				}
				
				object attObj;
				
				tblKey = "EmbeddedMessageObj,object";
				// The type number chooses the class the stored object is cast to; the file name
				// becomes that item's subject with leading control characters trimmed, or
				// "Untitled" when the subject is empty. Only type 4 also sets an extension, and
				// other numbers change nothing.
				switch (m_iEmbeddedMessageType)
				{
					case 4:
						Mail item = (Mail) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(item.Subject))
								m_FileName = TrimString(item.Subject);
							else
								m_FileName = "Untitled";
						}
						m_Extension = ".msg";
						break;
					
					case 1:
						attObj = (ContactItem) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(((ContactItem) attObj).Subject))
								m_FileName = TrimString(((ContactItem) attObj).Subject);
							else
								m_FileName = "Untitled";
						}
						break;
					
					case 2:
						attObj = (AppointmentItem) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(((AppointmentItem) attObj).Subject))
								m_FileName = TrimString(((AppointmentItem) attObj).Subject);
							else
								m_FileName = "Untitled";
						}
						break;
					
					case 5:
						attObj = (NoteItem) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(((NoteItem) attObj).Subject))
								m_FileName = TrimString(((NoteItem) attObj).Subject);
							else
								m_FileName = "Untitled";
						}
						break;
					
					case 6:
						attObj = (TaskItem) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(((TaskItem) attObj).Subject))
								m_FileName = TrimString(((TaskItem) attObj).Subject);
							else
								m_FileName = "Untitled";
						}
						break;
					
					case 13:
						attObj = (JournalItem) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(((JournalItem) attObj).Subject))
								m_FileName = TrimString(((JournalItem) attObj).Subject);
							else
								m_FileName = "Untitled";
						}
						break;
					
					case 3: //Distribution List
						attObj = (DistListItem) p_attach[tblKey];
						if (p_attach.Table.Columns.Contains(tblKey))
						{
							if (!string.IsNullOrEmpty(((DistListItem) attObj).Subject))
								m_FileName = TrimString(((DistListItem) attObj).Subject);
							else
								m_FileName = "Untitled";
						}
						break;
				}
			}
			catch (Exception exp)
			{
			}
			
			// Example: a file name of "Report.pdf" with no display name makes the display name
			// "Report.pdf"; an existing display name is kept.
			if (string.IsNullOrEmpty(m_DisplayName) && !string.IsNullOrEmpty(m_FileName))
				m_DisplayName = m_FileName;
			
		}
		/// <summary>
		/// Resets every field to its default: numbers to zero, flags to false, references to null,
		/// creation and modification times to DateTime.MinValue.
		/// </summary>
		private void initialize()
		{
			this.m_bEmbedded = false;
			this.m_EmbeddedMessage = null;
			this.m_FileSize = 0;
			this.m_Position = 0;
			this.m_Type = 0;
			this.m_attachmentNo = 0;
			this.m_MIMESeq = 0;
			this.m_AttachmentLinkID = 0;
			this.m_Flags = 0;
			this.m_Hidden = false;
			this.m_AttachmentContactPhoto = false;
			this.m_bOLEObject = false;
			this.m_Data = null;
			this.m_AdditionalInfo = null;
			this.m_DisplayName = null;
			this.m_FileName = null;
			this.m_FileNameLong = null;
			this.m_MIMEEncoding = null;
			this.m_PathName = null;
			this.m_PathNameLong = null;
			this.m_ContentID = null;
			this.m_ContentBase = null;
			this.m_ContentLocation = null;
			this.m_Extension = null;
			this.m_CreationTime = DateTime.MinValue;
			this.m_LastModificationTime = DateTime.MinValue;
			// The exception times get a fixed far-future value parsed with the invariant culture,
			// so the result does not depend on the machine's culture settings.
			this.m_ExceptionEndTime = DateTime.Parse("1/1/4500 12:00:00 AM", System.Globalization.CultureInfo.InvariantCulture);
			this.m_ExceptionStartTime = DateTime.Parse("1/1/4500 12:00:00 AM", System.Globalization.CultureInfo.InvariantCulture);
		}
	} //Attachment
} //TORTEZA.SysMessagingItems
