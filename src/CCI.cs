/*
 * Holds one card-encoding configuration and converts it between an XML tree and an encrypted
 * binary container. LoadFromXmlNode and SaveToXml walk the same commission/transponder shape. They
 * take a sector-based branch for MIFARE Classic and Plus types and an application-based branch for
 * DESFire, and they carry plugin elements through as raw nodes. SaveToCCIStream and
 * LoadFromCCIStream wrap that XML in two AES-CBC layers: the inner one is keyed from a password
 * through BCrypt and the outer one by GetOuterKey, with HEADER and VERSION in front.
 */
namespace CCIParser
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;

	using BCrypt.Net;
	using Org.BouncyCastle.Crypto;
	using Org.BouncyCastle.Crypto.Engines;
	using Org.BouncyCastle.Crypto.Modes;
	using Org.BouncyCastle.Crypto.Parameters;
	using Org.BouncyCastle.Crypto.Paddings;
	using Org.BouncyCastle.Security;

	public class CCI
	{
		/// <summary>
		/// Four-byte magic at the start of every CCI stream; the trailing NUL is part of the
		/// comparison in LoadFromCCIStream.
		/// </summary>
		private static readonly byte[] HEADER = Encoding.ASCII.GetBytes("CCI\0");

		/// <summary>
		/// Written right after HEADER; LoadFromCCIStream rejects any stream whose two version bytes
		/// differ.
		/// </summary>
		private static readonly byte[] VERSION = new byte[] { 1, 0 };

		public ChipType Type { get; set; }

		public MadRules MadRules { get; set; }

		/// <summary>
		/// Gets or sets the CCI schema revision.
		/// </summary>
		public string SchemaRevision { get; set; }

		public ByteOrder CardSerialNumberOrder { get; set; }

		public bool SkipCoding { get; set; }

		public int UidConverterId { get; set; }

		public int SiteCode { get; set; }

		public DesfireKey[] ResetKeys { get; set; }

		public PiccConfiguration PiccConfiguration { get; set; }

		public List<DesfireApplication> Applications { get; set; }

		public Dictionary<int, Sector> Sectors { get; set; }

		public Mad Mad { get; set; }

		public MagnaCartaData MagnaCartaData { get; set; }

		public string MasterKey { get; set; }

		public string ConfigurationKey { get; set; }

		public string Level2SwitchKey { get; set; }

		public string Level3SwitchKey { get; set; }

		public IDictionary<string, XmlNode> PluginData { get; set; }

		/// <summary>
		/// Collections start empty rather than null so HasWriteInstructions, Errors and SaveToXml
		/// can enumerate them; Mad, MagnaCartaData and PiccConfiguration stay null until loaded or
		/// set.
		/// </summary>
		public CCI()
		{
			this.ResetKeys = new DesfireKey[0];
			this.Applications = new List<DesfireApplication>();
			this.Sectors = new Dictionary<int, Sector>();
			this.PluginData = new Dictionary<string, XmlNode>();
		}

		/// <summary>
		/// True if any DESFire file, fixed sector or MAD sector holds data; a non-null
		/// MagnaCartaData counts on its own, without looking at its content.
		/// </summary>
		public bool HasWriteInstructions()
		{
			if (this.Applications.Any(application => application.Files.Values.Any(file => file.Data.Any())))
			{
				return true;
			}

			if (this.Sectors.Values.Any(sector => sector.DataAreas.Any(dataArea => dataArea.DataFields.Any())))
			{
				return true;
			}

			if (this.Mad != null && this.Mad.MadSectors.Any(sector => sector.Sector.DataAreas.Any(dataArea => dataArea.DataFields.Any())))
			{
				return true;
			}

			if (this.MagnaCartaData != null)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only DESFire application files are examined; sectors and the MAD are not consulted.
		/// </summary>
		public bool HasReadInstructions()
		{
			return this.Applications.Any(application => application.Files.Values.Any(file => file.ReadInstructions.Any()));
		}

		/// <summary>
		/// Collects errors from the DESFire applications only, so sector and MAD data are not
		/// validated here.
		/// </summary>
		public List<string> Errors()
		{
			List<string> errors = new List<string>();

			foreach (DesfireApplication application in this.Applications)
			{
				errors.AddRange(application.Errors());
			}

			return errors;
		}

		public void SaveToXml(string path)
		{
			using (XmlWriter xml = XmlWriter.Create(path, new XmlWriterSettings { Encoding = Encoding.UTF8 }))
			{
				this.SaveToXml(xml);
			}
		}

		/// <summary>
		/// With default settings XmlWriter leaves the given stream open when disposed, so
		/// SaveToCCIStream can still read its MemoryStream afterwards.
		/// </summary>
		public void SaveToXml(Stream stream)
		{
			using (XmlWriter xml = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = Encoding.UTF8 }))
			{
				this.SaveToXml(xml);
			}
		}

		/// <summary>
		/// Writes commission and transponder, then appends plugin XML inside commission after
		/// transponder closes, the same place LoadFromXmlNode looks for plugins.
		/// </summary>
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartDocument();

			xml.WriteStartElement("commission");
			xml.WriteAttributeString("skipCoding", this.SkipCoding.ToString());
			xml.WriteAttributeString("uidConverterID", this.UidConverterId.ToString());

			xml.WriteStartElement("transponder");
			// Each enum is written as the first string that RepresentationAttribute yields for its
			// value.
			xml.WriteAttributeString("cardSerialNumberOrder", RepresentationAttribute.GetRepresentations(CardSerialNumberOrder).FirstOrDefault());
			xml.WriteAttributeString("type", RepresentationAttribute.GetRepresentations(this.Type).FirstOrDefault());
			xml.WriteAttributeString("MADrules", RepresentationAttribute.GetRepresentations(this.MadRules).FirstOrDefault());
			xml.WriteAttributeString("schemaRevision", this.SchemaRevision);
			xml.WriteAttributeString("SiteCode", this.SiteCode.ToString());

			if (this.Type == ChipType.MifareClassic1k ||
				this.Type == ChipType.MifareClassic4k ||
				this.Type == ChipType.MifarePlus2k ||
				this.Type == ChipType.MifarePlus4k)
			{
				// Only MIFARE Plus carries the four key attributes; LoadFromXmlNode requires
				// masterKey and configurationKey for these types.
				if (this.Type == ChipType.MifarePlus2k ||
					this.Type == ChipType.MifarePlus4k)
				{
					xml.WriteAttributeString("masterKey", this.MasterKey);
					xml.WriteAttributeString("configurationKey", this.ConfigurationKey);
					xml.WriteAttributeString("level2SwitchKey", this.Level2SwitchKey);
					xml.WriteAttributeString("level3SwitchKey", this.Level3SwitchKey);
				}

				xml.WriteStartElement("sectors");

				// Each sector is wrapped in fixSector with its dictionary key as number, the shape
				// LoadFromXmlNode reads; output order follows the dictionary's enumeration.
				foreach (int number in this.Sectors.Keys)
				{
					xml.WriteStartElement("fixSector");
					xml.WriteAttributeString("number", number.ToString());

					this.Sectors[number].SaveToXml(xml);

					xml.WriteEndElement();
				}

				xml.WriteEndElement();

				if (this.Mad != null)
				{
					this.Mad.SaveToXml(xml);
				}

				if (this.MagnaCartaData != null)
				{
					this.MagnaCartaData.SaveToXml(xml);
				}
			}
			else if (this.Type == ChipType.Desfire)
			{
				// DESFire output is reset keys, then PICC configuration, then applications;
				// PiccConfiguration is dereferenced without a check, so it must be set for this
				// type.
				xml.WriteStartElement("reset");

				foreach (DesfireKey key in this.ResetKeys)
				{
					key.SaveToXml(xml);
				}

				xml.WriteEndElement();

				this.PiccConfiguration.SaveToXml(xml);

				xml.WriteStartElement("applications");

				foreach (DesfireApplication application in this.Applications)
				{
					application.SaveToXml(xml);
				}

				xml.WriteEndElement();
			}

			// Closes transponder; a chip type other than the five handled above gets only the
			// transponder attributes.
			xml.WriteEndElement();

			foreach (XmlNode node in this.PluginData.Values)
			{
				// Plugin nodes are emitted verbatim from OuterXml, so the writer neither escapes
				// nor checks them.
				xml.WriteRaw(node.OuterXml);
			}

			xml.WriteEndElement();

			xml.WriteEndDocument();
			xml.Flush();
		}

		/// <summary>
		/// Output is HEADER, VERSION, outer ciphertext, then outer IV. The outer plaintext is the
		/// inner ciphertext followed by the 24-byte user key and the 16-byte inner IV, the 40-byte
		/// tail LoadFromCCIStream splits off after decrypting.
		/// </summary>
		public void SaveToCCIStream(Stream stream, string userPassword)
		{
			using (MemoryStream xmlStream = new MemoryStream())
			{
				this.SaveToXml(xmlStream);

				SecureRandom random = new SecureRandom();

				// Fresh IVs on each save, so saving the same configuration twice gives different
				// bytes.
				byte[] initializationVector = GenerateRandomIV(random, 16);
				byte[] outerCipherInitializationVector = GenerateRandomIV(random, 16);

				IBufferedCipher userCipher = GetAES_CBC_Cipher(true, GetUserKey(userPassword), initializationVector);

				// PKCS7 padding rounds up to the next 16-byte multiple: 100 bytes of XML become
				// 112, and an exact multiple gains a full extra block.
				byte[] encryptedFile = userCipher.DoFinal(xmlStream.ToArray());

				byte[] encryptedData = encryptedFile.Concat(GetUserKey(userPassword)).Concat(initializationVector).ToArray();

				IBufferedCipher encryptCipher = GetAES_CBC_Cipher(true, GetOuterKey(), outerCipherInitializationVector);

				byte[] encryptedEncryptedData = encryptCipher.DoFinal(encryptedData);

				byte[] output = HEADER.Concat(VERSION).Concat(encryptedEncryptedData).Concat(outerCipherInitializationVector).ToArray();

				stream.Write(output, 0, output.Length);
			}
		}

		public static CCI LoadFromXmlFile(string path)
		{
			XmlDocument xml = new XmlDocument();
			// External resolution is turned off so loading does not fetch DTDs or entities from
			// outside the file.
			xml.XmlResolver = null;
			xml.Load(path);

			return LoadFromXmlNode(xml);
		}

		public static CCI LoadFromXmlString(string xmlString)
		{
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
			{
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.Load(stream);

				return LoadFromXmlNode(xml);
			}
		}

		/// <summary>
		/// Accepts either the commission element itself or a node, such as the XmlDocument, whose
		/// child is commission; the messages passed to the helpers name each required element or
		/// attribute.
		/// </summary>
		public static CCI LoadFromXmlNode(XmlNode xmlNode)
		{
			CCI cci = new CCI();

			XmlNode commission = xmlNode.Name == "commission" ? xmlNode : xmlNode.GetFirstChildNodeByTagName("commission", "CCI missing 'commission'");
			XmlNode transponder = commission.GetFirstChildNodeByTagName("transponder", "CCI missing 'transponder'");

			// CSN_lsb_first, when present, replaces cardSerialNumberOrder entirely; only the exact
			// text "true" selects LSB first, so "True" or "1" give MSB first.
			if (transponder.HasAttribute("CSN_lsb_first"))
			{
				var lsbFirst = transponder.GetStringAttribute("CSN_lsb_first", "false") == "true";
				cci.CardSerialNumberOrder = lsbFirst ? ByteOrder.LeastSignificantByteFirst : ByteOrder.MostSignificantByteFirst;
			}
			else
			{
				cci.CardSerialNumberOrder = transponder.GetEnumAttribute<ByteOrder>("cardSerialNumberOrder", ByteOrder.MostSignificantByteFirst);
			}

			cci.Type = transponder.GetEnumAttribute<ChipType>("type", ChipType.MifareClassic1k, "CCI missing 'type' for 'transponder'");
			cci.MadRules = transponder.GetEnumAttribute<MadRules>("MADrules", MadRules.None);
			cci.SchemaRevision = transponder.GetStringAttribute("schemaRevision", exceptionMessage: "CCI missing 'schemaRevision' for 'transponder'");
			cci.SkipCoding = commission.GetBoolAttribute("skipCoding", false);
			cci.UidConverterId = commission.GetIntAttribute("uidConverterID");
			cci.SiteCode = transponder.GetIntAttribute("SiteCode");

			transponder.GetFirstChildNodeByTagName("readFromSelf");

			if (cci.Type == ChipType.MifareClassic1k ||
				cci.Type == ChipType.MifareClassic4k ||
				cci.Type == ChipType.MifarePlus2k ||
				cci.Type == ChipType.MifarePlus4k)
			{
				XmlNode sectors = transponder.GetFirstChildNodeByTagName("sectors", "CCI missing 'sectors'");

				foreach (XmlNode fixSector in sectors.GetChildNodesByTagName("fixSector"))
				{
					int number = fixSector.GetIntAttribute("number", exceptionMessage: "CCI missing 'number' for 'fixSector'");
					XmlNode sector = fixSector.GetFirstChildNodeByTagName("sector", "CCI missing 'sector' for 'fixedSector'");

					// A repeated sector number replaces the earlier entry rather than failing.
					cci.Sectors[number] = Sector.LoadFromXmlNode(sector);
				}

				if (cci.Type == ChipType.MifarePlus2k ||
					cci.Type == ChipType.MifarePlus4k)
				{
					cci.MasterKey = transponder.GetStringAttribute("masterKey", exceptionMessage: "CCI missing 'masterKey' for 'transponder'");
					cci.ConfigurationKey = transponder.GetStringAttribute("configurationKey", exceptionMessage: "CCI missing 'configurationKey' for 'transponder'");
					cci.Level2SwitchKey = transponder.GetStringAttribute("level2SwitchKey", "00000000000000000000000000000000");
					cci.Level3SwitchKey = transponder.GetStringAttribute("level3SwitchKey", "00000000000000000000000000000000");
				}

				// MAD and MagnaCarta sections are optional; when absent the properties stay null,
				// which SaveToXml and HasWriteInstructions treat as nothing to write.
				XmlNode mad = transponder.GetFirstChildNodeByTagName("mad");
				if (mad != null)
				{
					cci.Mad = Mad.LoadFromXmlNode(mad);
				}

				XmlNode magnaCarta = transponder.GetFirstChildNodeByTagName("magnaCarta");
				if (magnaCarta != null)
				{
					cci.MagnaCartaData = MagnaCartaData.LoadFromXmlNode(magnaCarta);
				}
			}
			else if (cci.Type == ChipType.Desfire)
			{
				// Without a reset element ResetKeys keeps the constructor's empty array.
				XmlNode reset = transponder.GetFirstChildNodeByTagName("reset");
				if (reset != null)
				{
					List<DesfireKey> resetKeys = new List<DesfireKey>();
					foreach (XmlNode deskey in reset.GetChildNodesByTagName("deskey"))
					{
						resetKeys.Add(DesfireKey.LoadFromXmlNode(deskey));
					}
					cci.ResetKeys = resetKeys.ToArray();
				}

				XmlNode applications = transponder.GetFirstChildNodeByTagName("applications", "CCI missing 'applications'");
				foreach (XmlNode application in applications.GetChildNodesByTagName("application"))
				{
					cci.Applications.Add(DesfireApplication.LoadFromXmlNode(application));
				}

				XmlNode piccConfig = transponder.GetFirstChildNodeByTagName("piccConfig", "CCI missing 'piccConfig'");
				cci.PiccConfiguration = PiccConfiguration.LoadFromXmlNode(piccConfig);

				// KeyDef sets one byte order for every DESFire key loaded above, overriding each
				// key's own byteOrder; it has to run after reset, applications and piccConfig are
				// parsed, or the keys would not exist yet.
				if (transponder.HasAttribute("KeyDef"))
				{
					ByteOrder byteOrder = transponder.GetEnumAttribute<ByteOrder>("KeyDef", ByteOrder.LeastSignificantByteFirst);

					cci.PiccConfiguration.CardMasterKey.ByteOrder = byteOrder;

					if (cci.PiccConfiguration.MagnaCartaTransportKey != null)
					{
						cci.PiccConfiguration.MagnaCartaTransportKey.ByteOrder = byteOrder;
					}

					foreach (DesfireKey key in cci.ResetKeys)
					{
						key.ByteOrder = byteOrder;
					}

					foreach (DesfireApplication application in cci.Applications)
					{
						foreach (DesfireKey key in application.Keys.Values)
						{
							key.ByteOrder = byteOrder;
						}
					}
				}
			}

			// Plugins are keyed by their name attribute; unnamed ones are dropped and a later
			// plugin with the same name replaces an earlier one.
			foreach (XmlNode plugin in commission.GetChildNodesByTagName("plugin"))
			{
				var nameAttribute = plugin.Attributes["name"];
				if (nameAttribute != null)
				{
					cci.PluginData[nameAttribute.Value] = plugin;
				}
			}

			return cci;
		}

		/// <summary>
		/// Reverses SaveToCCIStream. With a password, the derived key must equal the key stored
		/// inside the file or "Invalid password" is thrown; with null, the stored key decrypts the
		/// payload directly.
		/// </summary>
		public static CCI LoadFromCCIStream(Stream stream, string userPassword = null)
		{
			byte[] header = new byte[HEADER.Length];
			if (stream.ReadAtLeast(header, header.Length, false) < header.Length ||
				!header.SequenceEqual(HEADER))
			{
				throw new Exception("Invalid CCI file");
			}

			byte[] version = new byte[VERSION.Length];
			if (stream.ReadAtLeast(version, version.Length, false) < version.Length ||
				!version.SequenceEqual(VERSION))
			{
				throw new Exception("Unsupported CCI version");
			}

			// Everything after the version bytes is read; its last 16 bytes are the outer IV.
			byte[] encryptedEncryptedDataWithOuterIV = ReadStreamToEnd(stream);

			byte[] outerCipherInitializationVector = encryptedEncryptedDataWithOuterIV.Skip(encryptedEncryptedDataWithOuterIV.Length - 16)
																			 .ToArray();

			byte[] encryptedEncryptedData = encryptedEncryptedDataWithOuterIV.Take(encryptedEncryptedDataWithOuterIV.Length - 16)
																				 .ToArray();

			IBufferedCipher decryptCipher = GetAES_CBC_Cipher(false, GetOuterKey(), outerCipherInitializationVector);

			byte[] encryptedData = decryptCipher.DoFinal(encryptedEncryptedData);

			// The decrypted outer layer ends with 24 key bytes and 16 IV bytes: 200 decrypted
			// bytes give a 160-byte inner ciphertext, key bytes 160–183 and IV bytes 184–199.
			byte[] encryptedFile = encryptedData.Take(encryptedData.Length - 40)
												.ToArray();

			byte[] userKey = encryptedData.Skip(encryptedData.Length - 40)
										  .Take(24)
										  .ToArray();

			byte[] initializationVector = encryptedData.Skip(encryptedData.Length - 16)
													   .ToArray();

			if (userPassword != null &&
				!userKey.SequenceEqual(GetUserKey(userPassword)))
			{
				throw new Exception("Invalid password");
			}

			IBufferedCipher userCipher = GetAES_CBC_Cipher(false, userPassword == null ? userKey : GetUserKey(userPassword), initializationVector);

			byte[] xmlData = userCipher.DoFinal(encryptedFile);

			using (MemoryStream xmlStream = new MemoryStream(xmlData))
			{
				XmlDocument xml = new XmlDocument();
				xml.XmlResolver = null;
				xml.Load(xmlStream);

				return LoadFromXmlNode(xml);
			}
		}

		/// <summary>
		/// Uses BCrypt with a fixed salt, so a given password always yields the same key, which
		/// lets the loader compare keys; the text after the last '$' is read as base64 once '.'
		/// becomes '+'.
		/// </summary>
		private static byte[] GetUserKey(string userPassword)
		{
			string hashedPassword = BCrypt.HashPassword(userPassword, "$2a$04$PLACEHOLDERSALTxxxxxxu");

			string base64 = hashedPassword.Substring(hashedPassword.LastIndexOf("$") + 1);
			base64 = base64.Replace(".", "+");

			// Pads to a multiple of four. A remainder of one cannot be fixed by '=' alone, so
			// 'A==' is added: the usual 53 characters after the last '$' become 56, decoding to 40
			// bytes, leaving 24 after skipping 16.
			int toAdd = (4 - base64.Length % 4) % 4;
			if (toAdd == 3)
			{
				base64 += "A==";
			}
			else
			{
				base64 += new string('=', toAdd);
			}

			return Convert.FromBase64String(base64).Skip(16).ToArray();
		}

		/// <summary>
		/// Takes any Random; SaveToCCIStream passes a SecureRandom, which derives from it.
		/// </summary>
		private static byte[] GenerateRandomIV(Random random, int length)
		{
			byte[] buffer = new byte[length];
			random.NextBytes(buffer);
			return buffer;
		}

		/// <summary>
		/// Save and load share this key, so changing it makes existing CCI files undecryptable.
		/// </summary>
		private static byte[] GetOuterKey()
		{
			return GetBytes(
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x00).ToArray();
		}

		private static byte[] GetBytes(params byte[] bytes)
		{
			return bytes;
		}

		/// <summary>
		/// AES-CBC with PKCS7 padding; the key length picks the AES variant, and on decryption
		/// DoFinal throws when the recovered padding is invalid.
		/// </summary>
		private static IBufferedCipher GetAES_CBC_Cipher(bool forEncryption, byte[] key, byte[] iv)
		{
			ParametersWithIV parameters = new ParametersWithIV(new KeyParameter(key), iv);

			CbcBlockCipher blockCipher = new CbcBlockCipher(new AesEngine());
			blockCipher.Init(forEncryption, parameters);

			PaddedBufferedBlockCipher cipher = new PaddedBufferedBlockCipher(blockCipher, new Pkcs7Padding());
			cipher.Init(forEncryption, parameters);

			return cipher;
		}

		/// <summary>
		/// Grows the buffer by bufferSize after each full read and trims after the first short one:
		/// 2500 bytes with bufferSize 1024 read 1024, 1024, then 452, giving 3072 − 1024 + 452 =
		/// 2500.
		/// </summary>
		private static byte[] ReadStreamToEnd(Stream stream, int bufferSize = 1024)
		{
			byte[] result = new byte[bufferSize];

			while (true)
			{
				int read = stream.ReadAtLeast(result.AsSpan(result.Length - bufferSize), bufferSize, false);
				if (read < bufferSize)
				{
					result = result.Take(result.Length - bufferSize + read).ToArray();
					break;
				}

				result = result.Concat(new byte[bufferSize]).ToArray();
			}

			return result;
		}
	}
}
