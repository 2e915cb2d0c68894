/*
 * Holds one application of a CCI and converts it to and from an application element: its
 * identifier and key type, its key settings, its numbered keys and files, and optional MM10 data.
 * Saving writes appConfig, then appKeys, files and MM10 as children. Loading reads the same
 * structure and hands each key to DesfireKey, each file to DesfireFile and the MM10 element to
 * MM10. Keys and files are indexed by their number attribute, and the stored key count is always
 * raised to cover the highest key number. Errors collects the per-file checks as text without
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CCIParser
{
	/// <summary>
	/// Container class that stores application level data parsed from a CCI
	/// </summary>
	public class DesfireApplication
	{
		/// <summary>
		/// Gets or sets the application ID (AID)
		/// </summary>
		public string ApplicationID { get; set; }

		/// <summary>
		/// Gets or sets the encryption type used by the application keys
		/// </summary>
		public EncryptionType KeyType { get; set; }

		/// <summary>
		/// Gets or sets the human readable description of the application
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets a value indicating that the app should be overwritten if it already exists on the card
		/// </summary>
		public bool OverwriteIfExists { get; set; }

		/// <summary>
		/// Gets or sets a value indicating that the application key settings are changeable
		/// </summary>
		public bool KeySettingsChangeable { get; set; }

		/// <summary>
		/// Gets or sets a value indicating that the application master key is required for directory access
		/// </summary>
		public bool KeyRequiredForDirectoryAccess { get; set; }

		/// <summary>
		/// Gets or sets a value indicating that the application key is required for create/delete
		/// </summary>
		public bool KeyRequiredForCreateDelete { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether changes to application keys are allowed
		/// </summary>
		public bool ApplicationKeyChangeable { get; set; }

		/// <summary>
		/// Gets or sets the value indicating what keys to use to change application keys
		/// </summary>
		public DesfireChangeKeySettings ChangeKey { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this application uses ISO file IDs
		/// </summary>
		public bool SupportsISOFileIDs { get; set; }

		/// <summary>
		/// Gets or sets the ISO file ID of the application
		/// </summary>
		public int? IsoFileID { get; set; }

		/// <summary>
		/// Gets or sets the dfName (ISO Name) which is used to select the application
		/// </summary>
		public string DfName { get; set; }

		/// <summary>
		/// Gets or sets the maximum number of keys this application can hold
		/// </summary>
		public int NumberOfKeys { get; set; }

		/// <summary>
		/// Gets or sets the keys
		/// </summary>
		public Dictionary<int, DesfireKey> Keys { get; set; }
		
		/// <summary>
		/// Gets or sets the files in this application
		/// </summary>
        public Dictionary<int, DesfireFile> Files { get; set; }
		
		/// <summary>
		/// Data to create an MM1.0 BlockNr from this application
		/// </summary>
		public MM10 MM10Data { get; set; }

        /// <summary>
		/// Initializes a new instance of the DesfireApplication class with empty keys and files
		/// </summary>
        public DesfireApplication()
        {
            // Both dictionaries start empty so loading, saving and Errors can add to them or
            // iterate them without null checks.
            Keys = new Dictionary<int, DesfireKey>();
			Files = new Dictionary<int, DesfireFile>();
        }

        /// <summary>
        /// Returns a list of informal errors (mistakes that the parser will be able to figure out)
        /// </summary>
        /// <returns>List of informal errors for this instance</returns>
        public List<string> Errors()
        {
            List<string> errors = new List<string>();

            // Only files are checked; the application's own settings add no errors, and an
            // application with no files returns an empty list.
            foreach (var file in this.Files.Values)
            {
                errors.AddRange(file.Errors());
            }

            return errors;
        }

		/// <summary>
		/// Saves the application to an open XmlWriter (must be in the middle of writing a CCI XML document)
		/// </summary>
		/// <param name="xml">XmlWriter to save the application</param>
		public void SaveToXml(XmlWriter xml)
		{
			xml.WriteStartElement("application");
				xml.WriteAttributeString("AID", this.ApplicationID);
				// The first representation string of each enum value is what gets written to the
				// attribute.
				xml.WriteAttributeString("type", RepresentationAttribute.GetRepresentations(this.KeyType).FirstOrDefault());
				xml.WriteAttributeString("desc", this.Description);
				xml.WriteAttributeString("overwrite_if_exists", this.OverwriteIfExists.ToString());

				xml.WriteStartElement("appConfig");
					xml.WriteAttributeString("keySettingsChangeable", this.KeySettingsChangeable.ToString());
					// Stored inverted to match the appMKeyNotNeeded attribute names;
					// LoadFromXmlNode negates the value again.
					xml.WriteAttributeString("appMKeyNotNeededForDirAccess", (!this.KeyRequiredForDirectoryAccess).ToString());
					xml.WriteAttributeString("appMKeyNotNeededForCreateDelete", (!this.KeyRequiredForCreateDelete).ToString());
					xml.WriteAttributeString("appMKeyChangeable", this.ApplicationKeyChangeable.ToString());
					xml.WriteAttributeString("changeKey", RepresentationAttribute.GetRepresentations(this.ChangeKey).FirstOrDefault());
					xml.WriteAttributeString("ISO", this.SupportsISOFileIDs.ToString());
					// A null IsoFileID formats as an empty string, so the attribute is written
					// empty rather than omitted.
					xml.WriteAttributeString("isoFileID", this.IsoFileID.ToString());
					xml.WriteAttributeString("dfName", this.DfName);

					// Key numbers can leave gaps, so the written count is the larger of
					// NumberOfKeys and the highest key number plus one. For NumberOfKeys 2 with
					// keys 0 and 4, the value written is 5. With no keys, NumberOfKeys is written
					// unchanged.
					int maximumNumberOfKeys = Math.Max(this.NumberOfKeys, this.Keys.Count == 0 ? 0 : this.Keys.Max(kv => kv.Key) + 1);
					xml.WriteAttributeString("MaxNumberOfKeys", maximumNumberOfKeys.ToString());
				xml.WriteEndElement();

				xml.WriteStartElement("appKeys");
				// Each key is written with its dictionary number so it returns to the same slot on
				// reload, and keys are written in dictionary enumeration order.
				foreach (int keyNumber in this.Keys.Keys)
				{
					this.Keys[keyNumber].SaveToXml(xml, keyNumber);
				}
				xml.WriteEndElement();

				xml.WriteStartElement("files");
				foreach (int fileNumber in this.Files.Keys)
				{
					this.Files[fileNumber].SaveToXml(xml, fileNumber);
				}
				xml.WriteEndElement();

				// Optionally save MM10 data
				if (this.MM10Data != null)
				{
					// MM10 data is written last, after the files, and only when present; on load,
					// a missing MM10 element leaves MM10Data null.
					this.MM10Data.SaveToXml(xml);
				}
			xml.WriteEndElement();
		}

		/// <summary>
		/// Loads a DesfireApplication from an XmlNode.
		/// </summary>
		/// <param name="xmlNode">Node to load the application from</param>
		/// <returns>Loaded application</returns>
        public static DesfireApplication LoadFromXmlNode(XmlNode xmlNode)
		{
			var application = new DesfireApplication();

			// AID and type are required. The other application attributes have defaults, and
			// overwrite_if_exists defaults to true.
			application.ApplicationID =	  xmlNode.GetStringAttribute("AID", null, "CCI missing 'AID' for 'application'");
			application.KeyType		  =		xmlNode.GetEnumAttribute<EncryptionType>("type", EncryptionType.None, "CCI missing or invalid 'type' for 'application'");
			application.Description   =		xmlNode.GetStringAttribute("desc", "", null);
			application.OverwriteIfExists =	xmlNode.GetBoolAttribute("overwrite_if_exists", true, null);

			// appConfig is required and holds every key-setting flag, while appKeys, files and
			// MM10 are optional children.
			var appConfigNode =					xmlNode.GetFirstChildNodeByTagName("appConfig", "CCI missing 'appConfig' for 'application'");

			application.KeySettingsChangeable		= appConfigNode.GetBoolAttribute("keySettingsChangeable", false, "CCI missing 'keySettingsChangeable' for 'appConfig'");
			application.KeyRequiredForDirectoryAccess = !appConfigNode.GetBoolAttribute("appMKeyNotNeededForDirAccess", false, "CCI missing 'appMKeyNotNeededForDirAccess' for 'appConfig'");
			application.KeyRequiredForCreateDelete = !appConfigNode.GetBoolAttribute("appMKeyNotNeededForCreateDelete", false, "CCI missing 'appMKeyNotNeededForCreateDelete' for 'appConfig'");
			application.ApplicationKeyChangeable	= appConfigNode.GetBoolAttribute("appMKeyChangeable", false, "CCI missing 'appMKeyChangeable' for 'appConfig'");

			application.ChangeKey		   =	appConfigNode.GetEnumAttribute<DesfireChangeKeySettings>("changeKey", DesfireChangeKeySettings.AuthenticateWithApplicationMasterKey, "CCI missing 'changeKey' for 'appConfig'");
			application.SupportsISOFileIDs =	appConfigNode.GetBoolAttribute("ISO", false, "CCI missing 'ISO' for 'appConfig'");
			// isoFileID and dfName are optional and stay null when absent.
			application.IsoFileID		   = appConfigNode.GetNullableIntAttribute("isoFileID", null, null);
			application.DfName			   = appConfigNode.GetStringAttribute("dfName", null, null);

			var appKeysNode = xmlNode.GetFirstChildNodeByTagName("appKeys", null);

			if (appKeysNode != null)
			{
				// If a key number repeats, the later key replaces the earlier one, because the
				// dictionary indexer overwrites.
				foreach (var deskeyNode in appKeysNode.GetChildNodesByTagName("deskey"))
				{
					var keyNumber = deskeyNode.GetIntAttribute("number", 0, "CCI missing 'number' for 'deskey'");

					application.Keys[keyNumber] = DesfireKey.LoadFromXmlNode(deskeyNode);
				}
			}

			// This is read after the keys so the declared maximum (default 1) can be raised to
			// cover them. With keys 0 and 3 and MaxNumberOfKeys 2, NumberOfKeys becomes 4.
			// SaveToXml applies the same rule, so saving and reloading keeps the value.
			application.NumberOfKeys = appConfigNode.GetIntAttribute("MaxNumberOfKeys", 1, null);
			application.NumberOfKeys = Math.Max(application.NumberOfKeys, application.Keys.Count == 0 ? 0 : application.Keys.Max(kv => kv.Key) + 1);

			var filesNode = xmlNode.GetFirstChildNodeByTagName("files", null);

			if (filesNode != null)
			{
				foreach (var fileNode in filesNode.GetChildNodesByTagName("file"))
				{
					// As with keys, if a file number repeats, only the last file with that number
					// is kept.
					var fileNumber = fileNode.GetIntAttribute("number", 0, "CCI missing 'number' for 'file'");

					application.Files[fileNumber] = DesfireFile.LoadFromXmlNode(fileNode);
				}
			}

			var mm10Node = xmlNode.GetFirstChildNodeByTagName("MM10", null);
			if (mm10Node != null)
			{
				application.MM10Data = MM10.LoadFromXmlNode(mm10Node);			
			}

			return application;
		}
	}
}
