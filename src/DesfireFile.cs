/*
 * Holds one file of an application and converts it to and from a file element: its communication
 * mode, type, four access rights, type-specific settings, data fields, records and read
 * instructions. The file type decides which fileConfig attributes are written and read. Standard
 * and backup data files use size; value files use limits and credit flags; record files use record
 * size, record count and a records child. All other settings stay at their defaults. Data fields
 * go in a dataArea element and read instructions in an optional readInstructions element. Errors
 * checks that the declared data fits the type's limits and returns problems as text instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CCIParser
{
	/// <summary>
	/// Container class that stores file level data parsed from a CCI
	/// </summary>
	public class DesfireFile
	{
		/// <summary>
		/// Gets or sets the communication mode of the file
		/// </summary>
		public CommunicationMode FileCommMode { get; set; }

		/// <summary>
		/// Gets or sets the file type
		/// </summary>
		public FileType Type { get; set; }

		/// <summary>
		/// Gets or sets the read access conditions
		/// </summary>
		public DesfireFileAccess ReadAccess { get; set; }

		/// <summary>
		/// Gets or sets the write access conditions
		/// </summary>
		public DesfireFileAccess WriteAccess { get; set; }

		/// <summary>
		/// Gets or sets the read and write access conditions
		/// </summary>
		public DesfireFileAccess ReadWriteAccess { get; set; }

		/// <summary>
		/// Gets or sets the rule for changing the other access rights
		/// </summary>
		public DesfireFileAccess ChangeAccessRights { get; set; }

		/// <summary>
		/// Gets or sets the ISO file ID
		/// </summary>
		public int? IsoFileID { get; set; }

		/// <summary>
		/// Gets or sets the file description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the size in bytes of the standard data or backup data file (unused if the file is a value file)
		/// </summary>
		public int SizeInBytes { get; set; }

		/// <summary>
		/// Get or sets the lower limit for a value file (unused if the file isn't a value file)
		/// </summary>
		public int LowerLimit { get; set; }

		/// <summary>
		/// Get or sets the upper limit for a value file (unused if the file isn't a value file)
		/// </summary>
		public int UpperLimit { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether limited credit is enabled for a value file (unused if the file isn't a value file)
		/// </summary>
		public bool IsLimitedCreditEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether using the "GetValue" function on this value file is free
		/// </summary>
		public bool IsGetValueFree { get; set; }

		/// <summary>
		/// Gets or sets the record size for a linear or cyclic record file (unused if the file isn't a record file)
		/// </summary>
		public int RecordSize { get; set; }

		/// <summary>
		/// Gets or sets the maximum number of records for a linear or cyclic record file (unused if the file isn't a record file)
		/// </summary>
		public int MaximumNumberOfRecords { get; set; }

		/// <summary>
		/// Gets or sets the data compositing the contents of standard data, backup data or value files
		/// </summary>
		public List<DataField> Data { get; set; }

		/// <summary>
		/// Gets or sets the records if this file is a record file, otherwise empty
		/// </summary>
		public List<DesfireRecord> Records { get; set; }

		/// <summary>
		/// Gets or sets the read instructions
		/// </summary>
		public List<ReadInstruction> ReadInstructions { get; set; }

        /// <summary>
		/// Initializes a new instance of the DesfireFile class with empty data
		/// </summary>
        public DesfireFile()
        {
            // All three lists start empty so SaveToXml and Errors can enumerate them for any file
            // type.
            Data = new List<DataField>();
			Records = new List<DesfireRecord>();
			ReadInstructions = new List<ReadInstruction>();
        }

        /// <summary>
        /// Returns a list of informal errors (mistakes that the parser will be able to figure out)
        /// </summary>
        /// <returns>List of informal errors for this instance</returns>
        public List<string> Errors()
        {
            List<string> errors = new List<string>();

            if (this.Type == FileType.StandardDataFile || this.Type == FileType.BackupDataFile)
            {
                // Check that the data will fit in the file size
                int minimumDataSize = Data.Sum(dataField => dataField.LengthInBits / 8);
                // Field lengths are in bits, and integer division drops any remainder, so a 12-bit
                // field counts as 1 byte. For example, two 64-bit fields total 16 bytes, so a
                // SizeInBytes of 10 reports an error naming 10 and 16.
                if (minimumDataSize > this.SizeInBytes)
                {
                    errors.Add(string.Format("File '{0}' is too small to fit all data fields (file size is {1}, total data fields size is {2})", this.Description, this.SizeInBytes, minimumDataSize));
                }

            }
            else if (this.Type == FileType.ValueFile)
            {
                // A value file may hold at most one data field; an empty Data list passes.
                if (this.Data.Count > 1)
                {
                    errors.Add(string.Format("File '{0}' has too many data fields (value files can only contain one data field)", this.Description));
                }

                // If the data is fixed, it better be a number (we don't know the encoding, so we assume standard unsigned integer is the right encoding)
                DataField dataField = this.Data.FirstOrDefault();
                if (dataField != null && dataField.Source == DataSource.Constant)
                {
                    int value;
                    // int.TryParse rejects decimals and values outside the Int32 range, so "12.5"
                    // and "3000000000" are reported while "-5" passes.
                    if (!int.TryParse(dataField.ConstantData, out value))
                    {
                        errors.Add(string.Format("File '{0}' has constant data ('{1}') that is not numeric", this.Description, dataField.ConstantData));
                    }
                }
            }
            else if (this.Type == FileType.LinearRecordFile || this.Type == FileType.CyclicRecordFile)
            {
                // Check that the data will fit in the file size
                for (int i = 0; i < this.Records.Count; i++)
                {
                    // Each record is checked separately against RecordSize, using the same
                    // rounding down from bits to whole bytes; the message gives the record's
                    // zero-based index.
                    int minimumRecordSize = this.Records[i].Data.Sum(dataField => dataField.LengthInBits / 8);
                    if (minimumRecordSize > this.RecordSize)
                    {
                        errors.Add(string.Format("File '{0}' contains a record that is too long (record size is {1}, but record {2} is {3} bytes long)", this.Description, this.RecordSize, i, minimumRecordSize));
                    }
                }

            }

            return errors;
        }

		/// <summary>
		/// Saves the file to an open XmlWriter (must be in the middle of writing a CCI XML document)
		/// </summary>
		/// <param name="xml">XmlWriter to save the file</param>
		/// <param name="fileNumber">File number to write</param>
		public void SaveToXml(XmlWriter xml, int? fileNumber)
		{
			xml.WriteStartElement("file");

				// A null fileNumber omits the attribute, but DesfireApplication.LoadFromXmlNode
				// asks for it on every file under an application.
				if (fileNumber != null)
					xml.WriteAttributeString("number", fileNumber.ToString());

				xml.WriteStartElement("fileConfig");
					xml.WriteAttributeString("commMode",          RepresentationAttribute.GetRepresentations(this.FileCommMode).FirstOrDefault());
					xml.WriteAttributeString("type",              RepresentationAttribute.GetRepresentations(this.Type).FirstOrDefault());
					xml.WriteAttributeString("readAccess",        RepresentationAttribute.GetRepresentations(this.ReadAccess).FirstOrDefault());
					xml.WriteAttributeString("writeAccess",       RepresentationAttribute.GetRepresentations(this.WriteAccess).FirstOrDefault());
					xml.WriteAttributeString("readWriteAccess",   RepresentationAttribute.GetRepresentations(this.ReadWriteAccess).FirstOrDefault());
					xml.WriteAttributeString("changeAccessRight", RepresentationAttribute.GetRepresentations(this.ChangeAccessRights).FirstOrDefault());
					// A null IsoFileID formats as an empty string, so the attribute is written
					// empty.
					xml.WriteAttributeString("isoFileID",         this.IsoFileID.ToString());
					xml.WriteAttributeString("desc",              this.Description);

					// Size is valid for standard data file or backup data file file types
					if (this.Type == FileType.StandardDataFile || this.Type == FileType.BackupDataFile)
					{
						xml.WriteAttributeString("size", this.SizeInBytes.ToString());
					}
					// Value files are valid for value file types
					else if (this.Type == FileType.ValueFile)
					{
						xml.WriteAttributeString("lowerLimit", this.LowerLimit.ToString());
						xml.WriteAttributeString("upperLimit", this.UpperLimit.ToString());
						xml.WriteAttributeString("limitedCreditEnabled", this.IsLimitedCreditEnabled.ToString());
						xml.WriteAttributeString("getValueFree", this.IsGetValueFree.ToString());
					}
					// Record file info is valid for linear or cyclic record file types
					else if (this.Type == FileType.LinearRecordFile || this.Type == FileType.CyclicRecordFile)
					{
						xml.WriteAttributeString("recordSize", this.RecordSize.ToString());
						xml.WriteAttributeString("maxNumberOfRecords", this.MaximumNumberOfRecords.ToString());

						// For record files, the records element is nested inside fileConfig, not
						// beside it, and LoadFromXmlNode looks for it in the same place.
						xml.WriteStartElement("records");
						foreach (DesfireRecord record in this.Records)
						{
							record.SaveToXml(xml);
						}
						xml.WriteEndElement();
					}

				xml.WriteEndElement();

				// Data area (all standard data, backup data and value files types can include this)
				xml.WriteStartElement("dataArea");
				foreach (DataField dataField in this.Data)
				{
					// dataArea is always written, even when it is empty; the same true argument is
					// passed to DataField.LoadFromXmlNode when reading.
					dataField.SaveToXml(xml, true);
				}
				xml.WriteEndElement();

				// readInstructions is left out entirely when the list is empty, and on load a
				// missing element leaves the list empty.
				if (this.ReadInstructions.Any())
				{
					xml.WriteStartElement("readInstructions");
					foreach (ReadInstruction readInstruction in this.ReadInstructions)
					{
						readInstruction.SaveToXml(xml);
					}
					xml.WriteEndElement();
				}

			xml.WriteEndElement();
		}

		/// <summary>
		/// Loads a DesfireFile from an XmlNode.
		/// </summary>
		/// <param name="xmlNode">Node to load the file from</param>
		/// <returns>Loaded file</returns>
        public static DesfireFile LoadFromXmlNode(XmlNode xmlNode)
		{
			var file = new DesfireFile();

			// fileConfig is the only required child; dataArea and readInstructions may be absent.
			var fileConfigNode				= xmlNode.GetFirstChildNodeByTagName("fileConfig",				"CCI missing 'fileConfig' for 'file'");

				file.FileCommMode		= fileConfigNode.GetEnumAttribute<CommunicationMode>("commMode",	CommunicationMode.Plain,						"CCI missing 'commMode' for 'fileConfig'");
				// Type is read before the type-specific attributes below, because it decides which
				// of them are looked up.
				file.Type				= fileConfigNode.GetEnumAttribute<FileType>("type",					FileType.StandardDataFile,						"CCI missing 'type' for 'fileConfig'");

				file.ReadAccess			= fileConfigNode.GetEnumAttribute<DesfireFileAccess>("readAccess",			DesfireFileAccess.AuthenticateWithKey0,		"CCI missing 'readAccess' for 'fileConfig'");
				file.WriteAccess		= fileConfigNode.GetEnumAttribute<DesfireFileAccess>("writeAccess",			DesfireFileAccess.AuthenticateWithKey0,		"CCI missing 'writeAccess' for 'fileConfig'");
				file.ReadWriteAccess	= fileConfigNode.GetEnumAttribute<DesfireFileAccess>("readWriteAccess",		DesfireFileAccess.AuthenticateWithKey0,		"CCI missing 'readWriteAccess' for 'fileConfig'");
				file.ChangeAccessRights = fileConfigNode.GetEnumAttribute<DesfireFileAccess>("changeAccessRight",	DesfireFileAccess.AuthenticateWithKey0,		"CCI missing 'changeAccessRight' for 'fileConfig'");
				file.IsoFileID			= fileConfigNode.GetNullableIntAttribute("isoFileID", null, null);
				file.Description		= fileConfigNode.GetStringAttribute("desc", "", null);

				// Attributes that belong to other file types are never read, so a size on a value
				// file is ignored and SizeInBytes stays 0.
				if (file.Type == FileType.StandardDataFile || file.Type == FileType.BackupDataFile)
				{
					file.SizeInBytes    = fileConfigNode.GetIntAttribute("size", 0, "CCI missing 'size' for 'fileConfig' (standard/backup file)");
				}
				// Value files are valid for value file types
				else if (file.Type == FileType.ValueFile)
				{
					file.LowerLimit          = fileConfigNode.GetIntAttribute("lowerLimit", 0, "CCI missing 'lowerLimit' for 'fileConfig' (value file)");
					file.UpperLimit          = fileConfigNode.GetIntAttribute("upperLimit", 0, "CCI missing 'upperLimit' for 'fileConfig' (value file)");
					file.IsLimitedCreditEnabled = fileConfigNode.GetBoolAttribute("limitedCreditEnabled", false, "CCI missing 'limitedCreditEnabled' for 'fileConfig' (value file)");
					file.IsGetValueFree		 = fileConfigNode.GetBoolAttribute("getValueFree", false, "CCI missing 'getValueFree' for 'fileConfig' (value file)");
				}
				// Record file info is valid for linear or cyclic record file types
				else if (file.Type == FileType.LinearRecordFile || file.Type == FileType.CyclicRecordFile)
				{
					file.RecordSize = fileConfigNode.GetIntAttribute("recordSize", 0, "CCI missing 'recordSize' for 'fileConfig' (linear/cyclic record file");
					file.MaximumNumberOfRecords = fileConfigNode.GetIntAttribute("maxNumberOfRecords", 0, "CCI missing 'maxNumberOfRecords' for 'fileConfig' (linear/cyclic record file");

					// records is looked up under fileConfig, matching where SaveToXml writes it,
					// and records are added in document order.
					var recordsNode = fileConfigNode.GetFirstChildNodeByTagName("records", null);

					if (recordsNode != null)
					{
						foreach (XmlNode recordNode in recordsNode.GetChildNodesByTagName("record"))
						{
							file.Records.Add(DesfireRecord.LoadFromXmlNode(recordNode));
						}
					}
				}

			// Data area (all standard data, backup data and value files types can include this)
			var dataAreaNode			= xmlNode.GetFirstChildNodeByTagName("dataArea", null);

			if (dataAreaNode != null)
			{
				foreach (var dataNode in dataAreaNode.GetChildNodesByTagName("data"))
				{
					// Fields are appended in document order, which is the order SaveToXml writes
					// them back.
					file.Data.Add(DataField.LoadFromXmlNode(dataNode, true));
				}
			}

			var readInstructionsNode = xmlNode.GetFirstChildNodeByTagName("readInstructions", null);

			if (readInstructionsNode != null)
			{
				foreach (var readNode in readInstructionsNode.GetChildNodesByTagName("read"))
				{
					file.ReadInstructions.Add(ReadInstruction.LoadFromXmlNode(readNode, true));
				}
			}

			return file;
		}
	}
}
