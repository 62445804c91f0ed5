using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices.SettingsService;
using Siemens.Automation.DomainModel;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.ObjectFrame.Meta;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.UserManagement;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Resources;
using Siemens.Welrator.HwConfiguration.SecurityNg.Model;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates
{
	/// <summary>
	/// This type contains functionality to create a new object representing a valid certificate.
	/// </summary>
	internal class CertificateCreator : IDisposable
	{
		#region Private fields
		private const string s_NcmSecurityCertificate = "NCM\\SecurityCertificate";
		private const string s_SecurityFolderSubType = "SecurityNgFolder";
		private const string s_CertificateFolderSubType = "NcmSec.CertificateFolder";
		private IWorkingContext m_WorkingContext;
		private UserManagement.ISecUM m_UserManagement = null;

		private ICoreObject m_CertificateFolder;

		private const int s_CurrentCertSerializeVersion = 16000000;
		private const int s_ArraySizeFieldLength = 4;
		private OpenSsl.IOpenSslManager m_OpenSslManager = null;
		private UInt32 m_MaxCertificateId;

		#endregion Private fields
		#region Constructors

		/// <summary>
		/// Default Constructor.
		/// </summary>
		/// <param name="workingContext">working context that <see cref="CertificateCreator"/> should use.</param>
		public CertificateCreator(IWorkingContext workingContext)
			: base()
		{
			m_WorkingContext = workingContext;
		}

		#endregion Constructors
		#region Properties

		private List<UInt32> UsedCertificateIds
		{
			get
			{
				var certificates = AllCertificates; // all certificates
				var usedIds = new List<uint>();
				foreach (var c in certificates)
				{
					// The folder's current id is the fallback for a certificate lacking the
					// attribute, so such certificates count as using that id.
					UInt32 id = GetAttrFromCfgObj<uint>(c.GetConfigObject(), "CertificateID", CurrentCertificateId, true);
					usedIds.Add(id);
				}
				return usedIds;
			}
		}

		private uint MaxCertificateId
		{
			get
			{
				// Zero means not yet read; the setting is looked up once and cached, and without a
				// settings service or setting the limit stays at UInt32.MaxValue.
				if (m_MaxCertificateId == 0)
				{
					// let's check the accuracy of MaxCertID
					var settingsService = m_WorkingContext.DlcManager.Load("Siemens.Automation.CommonServices.SettingsService") as ISettingsService;
					m_MaxCertificateId = UInt32.MaxValue; // Fallback value, if nothing is found in NCM
					if (settingsService != null)
					{
						var maxCertificates = 0;
						if (TryGetSettingValue(settingsService, "NcmUtilities/CertificateCreation/MaxCertificates", ref maxCertificates))
							m_MaxCertificateId = (UInt32)maxCertificates;
					}
				}
				return m_MaxCertificateId;
			}
		}

		internal UInt32 CurrentCertificateId
		{
			get
			{
				return GetAttrFromCfgObj<uint>(CertificateFolder.GetConfigObject(), "CertificateCurrentID", 0, false);
			}
			// Once the stored id has reached the maximum, further writes are silently ignored, so
			// the counter never goes past MaxCertificateId.
			set
			{
				if (CurrentCertificateId >= MaxCertificateId)
				{
					return;
				}
				SetAttrOfCfgObj<uint>(CertificateFolder.GetConfigObject(), "CertificateCurrentID", value, false);
			}
		}

		/// <summary>
		/// The <see cref="OpenSslManager"/> is used to create valid certificates or import certificates from the file system.
		/// The returned values can be used for the <see cref="Serialize"/> method.
		/// </summary>
		private OpenSsl.IOpenSslManager OpenSslManager
		{
			get
			{
				if (m_OpenSslManager == null && m_WorkingContext != null)
				{
					m_OpenSslManager = m_WorkingContext.DlcManager.Load("Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.OpenSslManager")
						as OpenSsl.IOpenSslManager;
				}
				return m_OpenSslManager;
			}
		}

		internal ISecUM UserManagement
		{
			get
			{
				if (m_UserManagement == null)
				{
					m_UserManagement = m_WorkingContext.DlcManager.Load("Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Sec.UserManagement.UmService") as ISecUM;
				}
				return m_UserManagement;
			}
		}

		/// <summary>
		/// Gets the CertificateFolder inside the SecureNgFolder.
		/// </summary>
		internal ICoreObject CertificateFolder
		{
			get
			{
				// The folder is looked up through the project context first and cached; the system
				// core context is tried only when that finds nothing.
				if (m_CertificateFolder == null)
				{
					ICoreObject project = GetProjectAsCoreObject();
					ICoreObject securityFolder = SecurityFolderFromProject(project);
					m_CertificateFolder = GetFolder(securityFolder, s_CertificateFolderSubType);
				}
				// if I wasn't able to find the CertificateFolder with the current projectContext, I could maybe find something, by looking
				// inside the system-CoreContext
				if (m_CertificateFolder == null)
				{
					ICorePersistence corePersistence = m_WorkingContext.DlcManager.Load("Siemens.Automation.ObjectFrame.CorePersistence", true) as ICorePersistence;
					if (corePersistence != null)
					{
						ICoreObject project = GetProjectAsCoreObject(corePersistence.ProjectContext);
						if (project != null)
						{
							m_CertificateFolder = GetFolder(SecurityFolderFromProject(project), s_CertificateFolderSubType);
						}
					}
				}
				// A cached folder that has been deleted is dropped, so the next access looks it up
				// again.
				if (m_CertificateFolder != null && m_CertificateFolder.IsDeleted)
				{
					m_CertificateFolder = null;
				}
				return m_CertificateFolder;
			}
			set
			{
				m_CertificateFolder = value;
			}
		}

		internal ICoreObjectCollection AllCertificates
		{
			get
			{
				return GetChildren(CertificateFolder);
			}
		}
		#endregion Properties
		#region operations

		// Getter ///////////////////////////////////////////////
		/// <summary>
		/// This method retrieves all certificates, which have all given CertificateFeatures enabled.
		/// </summary>
		/// <param name="certificateFeatures">The CertificateFeatures.</param>
		/// <returns>An IList which contains all certificate ICoreObjects having all given CertificateFeatures.</returns>
		public IList<ICoreObject> GetCertificates(CertificateFeatures certificateFeatures)
		{
			List<ICoreObject> l = new List<ICoreObject>();
			foreach (var certificate in AllCertificates ?? Enumerable.Empty<ICoreObject>())
			{
				var feat = GetDecryptedAttrFromCfgObj<ulong>(certificate.GetConfigObject(), "CertificateFeatures", 0);
				// HasFlag is called on the requested features with the stored value as argument,
				// so a certificate matches when all of its own stored features are among the
				// requested ones; a stored 0 matches every request.
				if (certificateFeatures.HasFlag((CertificateFeatures)feat))
				{
					l.Add(certificate);
				}
			}
			return l;
		}

		/// <summary>
		/// This method retrieves the certificate of a given Certificate ID.
		/// </summary>
		/// <param name="certificateId">Certificate ID</param>
		/// <returns>The certificate, that has the given certificate ID.</returns>
		public ICoreObject GetCertificate(UInt32 certificateId)
		{
			IEnumerable<ICoreObject> coreObjects = AllCertificates ?? Enumerable.Empty<ICoreObject>();
			ICoreObject toReturn = null;
			foreach (var certificate in coreObjects)
			{
				if (certificate != null && certificate.IsTypeOf(SecurityNgCertificateData.FullName))
				{
					var certCfgObj = certificate.GetConfigObject();
					if (certificateId == GetAttrFromCfgObj<uint>(certCfgObj, "CertificateID", 0, false))
					{
						toReturn = certCfgObj.CoreObject;
						break;
					}
				}
			}
			return toReturn;
		}

		/// <summary>
		/// This method retrieves the certificate with the same certificate (as string in permission format).
		/// </summary>
		/// <param name="certAsPem">certificate (string) in pem-format</param>
		/// <returns>The certificate, that has the same certificate.</returns>
		public ICoreObject GetCertificate(string certAsPem)
		{
			IEnumerable<ICoreObject> coreObjects = AllCertificates ?? Enumerable.Empty<ICoreObject>();
			ICoreObject toReturn = null;
			foreach (var certificate in coreObjects)
			{
				if (certificate != null && certificate.IsTypeOf(SecurityNgCertificateData.FullName))
				{
					var certCfgObj = certificate.GetConfigObject();
					if (certAsPem == GetDecryptedAttrFromCfgObj<string>(certCfgObj, "CertificatePublic", string.Empty))
					{
						toReturn = certCfgObj.CoreObject;
						break;
					}
				}
			}
			return toReturn;
		}

		/// <summary>
		/// This method writes the certificate values (own certificate) to the given config object.
		/// </summary>
		/// <param name="certificate">The Certificate-Data Type</param>
		/// <param name="coreObject">The Config-Object in which the certificate values should be written</param>
		/// <param name="incCertificateId">Change the certificate's CertificateID</param>
		public IList<ErrorAndWarning> SaveCertificate(ICertificate certificate, ICoreObject coreObject, bool incCertificateId)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}
			string subtype = Helper.GetDescriptionStringOfEnum(certificate.CertificateCategory);
			IConfigObject configObj = coreObject.GetConfigObject();
			CreateAdditionalCertificateAttributes(configObj, subtype);
			return SetCertificateAttributes(configObj, certificate, subtype, incCertificateId);
		}

		// Item Creation //
		/// <summary>
		/// Creates and adds the default-certificate ICoreObject to the ICoreObject-folder CertificateFolder.
		/// </summary>
		/// <returns>A Config-Object of the created ICoreObject.</returns>
		public IConfigObject CreateCertificateObject()
		{
			ICoreObject project = GetProjectAsCoreObject();
			IConfigObject configCertificate;
			using (var itemCreator = new ItemCreator(project.LoadHwcnBasicsFacadeDlc().WorkingContext))
			{
				configCertificate = itemCreator.CreateConfigObject(s_NcmSecurityCertificate, "X.509 Certificate", CertificateFolder);
			}
			return configCertificate;
		}

		/// <summary>
		/// This method is used to create the trusted certificates folder.
		/// </summary>
		/// <param name="parentCoreObject">The parent object.</param>
		/// <returns>An IConfigObject that represents the folder containing the trusted certificates.</returns>
		public IConfigObject CreateTrustedCertificateObject(ICoreObject parentCoreObject)
		{
			if (parentCoreObject == null)
				throw new ArgumentNullException("parentCoreObject");

			var project = GetProjectAsCoreObject();

			IConfigObject trustedContainerConfigObject;
			using (var itemCreator = new ItemCreator(project.LoadHwcnBasicsFacadeDlc().WorkingContext))
			{
				int securityProjectVersion;
				CoreAttributeAccess.GetAttribute(CertificateFolder, "ProjectVersionSecurity",
					"Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData", out securityProjectVersion, -2, false);

				string folderName = "TrustedCertificates_" + Helper.GetModuleStationName(parentCoreObject);
				trustedContainerConfigObject = itemCreator.CreateConfigObject(s_NcmSecurityCertificate, folderName, parentCoreObject);
			}
			if (trustedContainerConfigObject == null) { return null; }
			// The created object is marked as a trusted certificate container through its subtype.
			trustedContainerConfigObject.AttributeAccess.SetAnyAttribute<string>("Subtype", "NcmSec.Certificate.TrustedContainer").IsOkay.Assert();
			return trustedContainerConfigObject;
		}

		/// <summary>
		/// This method deserializes a given CoreBlob.
		/// </summary>
		/// <param name="blob">The CoreBlob to deserialize.</param>
		/// <returns>The deserialized certificate.</returns>
		internal ICertificate Deserialize(CoreBlob blob)
		{
			if (blob == null)
			{
				throw new ArgumentNullException("blob");
			}
			CoreBlob decryptedObject = new CoreBlob();
			// The whole blob is encrypted at core level; a failed decrypt yields null rather than
			// an exception.
			var crypt_ret = UserManagement.Decrypt<CoreBlob>(blob.ReadToArray(), out decryptedObject, SecurityLevel.Core);
			if (crypt_ret != CryptReturnCode.Success)
			{
				return null;
			}
			var blobCreate = new BlobCreator(decryptedObject);
			// The first int of the decrypted blob is the format version; a version newer than this
			// reader knows yields null rather than a misread certificate.
			var versNumber = blobCreate.DeSerializeInt();
			if (versNumber > s_CurrentCertSerializeVersion)
			{
				return null;
			}

			// Versions below 14000001 were written without encoding, so the reader must switch
			// Encode off before reading any further field.
			if (versNumber < 14000001)
				blobCreate.Encode = false;
			else
				blobCreate.Encode = true;

			return ReadObject(blobCreate, versNumber);
		}

		/// <summary>
		/// This method adds a certificate to a security element (CP or User) which is defined by CoreObjects.
		/// </summary>
		/// <param name="fromLink">CoreObject to which the security element should be linked.</param>
		/// <param name="toLink">Security element CoreObject which should be linked.</param>
		/// <param name="relation">The relation from the certificate to the security element.</param>
		/// <returns><c>True</c> if the add-operation was successful, otherwise <c>false</c>.</returns>
		public bool AddSecurityElementLink(ICoreObject fromLink, ICoreObject toLink, int relation)
		{
			if (fromLink == null)
			{
				throw new ArgumentNullException("fromLink");
			}
			if (toLink == null)
			{
				throw new ArgumentNullException("toLink");
			}

			int res = 0;
			if (relation > 0)
			{
				res = fromLink.AddLink((RelationId)relation, toLink);
			}
			// A relation of 0 or less adds no link yet still reports success.
			return res >= 0 ? true : false;
		}
		#endregion operations
		#region IDisposable Members

		/// <summary>
		/// Unload the Certificate Factory and the UserManagement
		/// </summary>
		public void Dispose()
		{
			if (m_WorkingContext != null)
			{
				// Only services this instance loaded itself are unloaded; afterwards every field
				// is cleared, so the instance cannot be used again.
				var dlc = m_OpenSslManager as IDlc;
				if (dlc != null)
				{
					m_WorkingContext.DlcManager.Unload(dlc);
				}

				dlc = m_UserManagement as IDlc;
				if (dlc != null)
				{
					m_WorkingContext.DlcManager.Unload(dlc);
				}
			}

			m_OpenSslManager = null;
			m_CertificateFolder = null;
			m_UserManagement = null;
			m_WorkingContext = null;
		}

		#endregion

		#region private helper methods
		private ICoreObject GetProjectAsCoreObject()
		{
			ICorePersistence corePersistence = (m_WorkingContext.DlcManager.Load("Siemens.Automation.ObjectFrame.CorePersistence")) as ICorePersistence;
			if (corePersistence == null)
			{
				throw new NotSupportedException("ICorePersistence is missing!");
			}
			return GetProjectAsCoreObject(corePersistence.ProjectContext);
		}

		/// <summary>
		/// Helper method to get the CoreObject of a IProject.
		/// </summary>
		private ICoreObject GetProjectAsCoreObject(ICoreContext coreContext)
		{
			if (coreContext == null)
			{
				throw new ArgumentNullException("coreContext");
			}

			return coreContext.EnvironmentRootObject;
		}

		/// <summary>
		/// This method gets the SecurityFolder object from the given project.
		/// </summary>
		/// <param name="project">Context coreObject, projectcontext in the most cases.</param>
		/// <returns>The SecurityFolder of a given Project or null if folder could not be found.</returns>
		private ICoreObject SecurityFolderFromProject(ICoreObject project)
		{
			ICoreObject securityFolder = null;
			if (project != null)
			{
				var projectsRootFolders = project.GetLinkedObjects(ProjectData.Folders);

				int count = projectsRootFolders.Count;
				for (int i = 0; i < count; i++)
				{
					ICoreAttributes folderAttr = projectsRootFolders[i].GetAttributeSet(typeof(ICoreAttributes), false) as ICoreAttributes;
					// The folder's attribute set is used without a null check, so every project
					// root folder must carry ICoreAttributes.
					if (folderAttr.Subtype == s_SecurityFolderSubType)
					{
						securityFolder = projectsRootFolders[i];
						break;
					}
				}
			}
			return securityFolder;
		}

		/// <summary>
		/// Assigns a new value to an object's attribute.
		/// </summary>
		/// <typeparam name="T">The attribute's type</typeparam>
		/// <param name="configObject">The ConfigObject.</param>
		/// <param name="name">The attribute's name.</param>
		/// <param name="newValue">The new value to assign</param>
		/// <param name="assert">Raise assertion, when failing to set attribute.</param>
		/// <returns>True, if the attribute has been successfully set to the new value.</returns>
		internal bool SetAttrOfCfgObj<T>(IConfigObject configObject, string name, T newValue, bool assert = true)
		{
			if (configObject == null) { return false; }

			if (!configObject.AttributeAccess.SetAnyAttribute(name, newValue).IsOkay)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Assigns a new value to an object's attribute. Encrypts the data, if possible.
		/// </summary>
		/// <typeparam name="T">The attribute's type</typeparam>
		/// <param name="configObject">The ConfigObject.</param>
		/// <param name="name">The attribute's name.</param>
		/// <param name="newValue">The new value to assign</param>
		/// <returns>True, if the attribute has been successfully set to the new value.</returns>
		private bool SetEncryptedAttrOfCfgObj<T>(IConfigObject configObject, string name, T newValue)
		{
			if (configObject == null) { return false; }
			if (string.IsNullOrEmpty(name)) { return false; }
			byte[] encrypted = null;
			CryptReturnCode retCrypto = CryptReturnCode.Error;
			// Encryption needs a logged-in user; without one, or if encryption fails, the value is
			// stored as plain data of its own type.
			if (UserManagement.LoggedInSecUser != null)
			{
				retCrypto = UserManagement.Encrypt<T>(newValue, out encrypted, SecurityLevel.Detail);
			}
			if (retCrypto == CryptReturnCode.Success && encrypted != null)
			{
				// Encrypted bytes are kept as a Base64 string, which is why
				// GetDecryptedAttrFromCfgObj accepts only string attributes.
				return SetAttrOfCfgObj<string>(configObject, name, Convert.ToBase64String(encrypted), true);

			}
			else
			{
				// Cannot encrypt, so plain data is taken, unencrypted
				return SetAttrOfCfgObj<T>(configObject, name, newValue, true);
			}
		}

		/// <summary>
		/// Retrieves a decrypted version of the attribute's value.
		/// </summary>
		/// <typeparam name="T">The attribute's type</typeparam>
		/// <param name="configObject">The ConfigObject.</param>
		/// <param name="name">The attribute's name.</param>
		/// <param name="defaultValue">The ConfigObject's attribute's default value, in case of an error.</param>
		/// <returns>The attribute's value</returns>
		internal T GetDecryptedAttrFromCfgObj<T>(IConfigObject configObject, string name, T defaultValue)
		{
			// Attributes not of type string cannot hold Base64 ciphertext, so their default is
			// returned without reading them.
			if (!IsStringAttribute(configObject, name)) { return defaultValue; }

			var encryptedValue = GetAttrFromCfgObj<string>(configObject, name, defaultValue.ToString());

			// Cannot decrypt if no user is logged in
			if (UserManagement.LoggedInSecUser == null) { return defaultValue; }

			// The stored text is expected to be Base64; a plain value written while no user was
			// logged in does not decode and gives the default value.
			byte[] toDec;
			try
			{
				toDec = Convert.FromBase64String(encryptedValue);
			}
			catch (FormatException)
			{
				return defaultValue;
			}
			T dec;   // use default value, if decryption fails
			if (UserManagement.Decrypt<T>(toDec, out dec, SecurityLevel.Detail) == CryptReturnCode.Success)
			{
				return dec;
			}

			return defaultValue;
		}

		/// <summary>
		/// This method writes the certificate values (own certificate) to the given config object.
		/// </summary>
		/// <param name="configObject">The Certificate-Config-Object to write the values.</param>
		/// <param name="certificate">The Certificate-Data Type.</param>
		/// <param name="subType">The subtype of the certificate(CA, SSLServerCertificate).</param>
		/// <param name="incCertificateId">Change the certificate's CertificateID</param>
		internal IList<ErrorAndWarning> SetCertificateAttributes(IConfigObject configObject, ICertificate certificate,
			string subType, bool incCertificateId)
		{
			if (configObject == null)
			{
				throw new ArgumentNullException("configObject");
			}
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			var cBlob = this.Serialize(certificate);
			CoreAttributeAccess.SetAttribute(configObject.ConfigObject.CoreObject,
				"Certificate", "Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData", cBlob);

			SetAttrOfCfgObj<string>(configObject, "Subtype", subType);

			string timeVal = string.Empty;
			// Only the expiry time is stored; the ValidFrom string is computed and then
			// overwritten.
			if (certificate.ValidUntil != null)
			{
				timeVal = certificate.ValidFrom.ToLocalTime().ToString();
				timeVal = certificate.ValidUntil.ToLocalTime().ToString() ;
			}
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesValidTo", timeVal);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesCommonName", certificate.CommonName);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesCountry", certificate.Country);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesOrganization", certificate.Organization);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesIssuerName", certificate.IssuerName);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesIssuerCountry", certificate.IssuerCountry);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesIssuerOrganization", certificate.IssuerOrganization);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePublic",
				Encoding.UTF8.GetString(certificate.PublicCertificate));
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificatePropertiesHasPrivateKey",
				Convert.ToUInt32(certificate.HasPrivateKey()).ToString());
			SetEncryptedAttrOfCfgObj<string>(configObject, "CryptoKeyType",
				Convert.ToUInt32(certificate.CryptoKeyType).ToString());

			// Increment the current certificate ID only if it is less then the max
			// If we cross the max, sees if there are smaller values missing and replaces is with the first missing
			var errorWarningList = new List<ErrorAndWarning>();
			// Ids rise one by one until the maximum; past it, the first gap among the ids already
			// in use is reused, and only when there is no gap does the certificate get the maximum
			// itself, with a warning.
			if (incCertificateId)
			{
				if (CurrentCertificateId >= MaxCertificateId)
				{
					// We already reached this value... so this certificate gets the first Id found as missing value
					
					var missingIds = UIntExtensions.FindMissing(UsedCertificateIds);
					if (missingIds != null)
					{
						UInt32? id = (UIntExtensions.FindMissing(UsedCertificateIds).Cast<UInt32?>().FirstOrDefault<UInt32?>());
						if (!id.HasValue)
						{
							var eAw = new ErrorAndWarning(new MultiLanguageString("CertificateIndexOutOfBound", typeof(ErrorMessageResource)),
								Severity.Warning);
							errorWarningList.Add(eAw);
							// This is just a fallback, in the multicertificate store every certificate ID should be used once
							id = MaxCertificateId;
						}
						SetAttrOfCfgObj<uint>(configObject, "CertificateID", id.Value);
					}
				}
				else
				{
					CurrentCertificateId++;
					SetAttrOfCfgObj<uint>(configObject, "CertificateID", CurrentCertificateId);
				}
			}
			certificate.CertificateId = GetAttrFromCfgObj<uint>(configObject, "CertificateID", certificate.CertificateId, false);
			SetEncryptedAttrOfCfgObj<UInt64>(configObject, "CertificateFeatures", (UInt64)certificate.CertificateFeatures);
			SetEncryptedAttrOfCfgObj<Int64>(configObject, "CertificateCategory", (Int64)certificate.CertificateCategory);
			SetEncryptedAttrOfCfgObj<string>(configObject, "CertificateResponsibility",
				Convert.ToUInt32(certificate.CertificateResponsibility).ToString());
			// Projects from before this attribute existed make the first write fail; the attribute
			// is added with "0" and the write is tried again.
			if(!SetEncryptedAttrOfCfgObj<Int64>(configObject, "CertificateChanged", (long)certificate.CertificateChanged))
			{
				AddAttrToCfgObj<string>(configObject, "CertificateChanged","0", false); // old projects have no attr crtCahnged, so create it with 0
				SetEncryptedAttrOfCfgObj<Int64>(configObject, "CertificateChanged", (long)certificate.CertificateChanged);
			};
			int projectSecurityVersion;
			CoreAttributeAccess.GetAttribute(CertificateFolder, "ProjectVersionSecurity",
				"Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData", out projectSecurityVersion, -2, false);
			SetAttrOfCfgObj<int>(configObject, "ProjectVersionSecurity", projectSecurityVersion, false);
			SetEncryptedAttrOfCfgObj<Int64>(configObject,"CertificateUsage", (int)certificate.CertificateUsage);
			WriteModificationTime(configObject);
			return errorWarningList;
		}

		/// <summary>
		/// This method serializes an ICertificate.
		/// </summary>
		/// <param name="certificate">The certificate to serialize.</param>
		/// <returns>A CoreBlob containing the serialized certificate.</returns>
		private CoreBlob Serialize(ICertificate certificate)
		{
			CoreBlob blob = new CoreBlob();
			if (certificate != null)
			{
				var blobCreate = new BlobCreator();
				blobCreate.Encode = true;
				blobCreate.SerializeInt(s_CurrentCertSerializeVersion);
				WriteObject(certificate, blobCreate);
				byte[] encryptedObject;
				// When encryption fails an empty blob is returned, so the stored certificate
				// attribute ends up empty rather than holding plain data.
				var crypt_ret = UserManagement.Encrypt<CoreBlob>(blobCreate.ToBlob(), out encryptedObject, SecurityLevel.Core);
				if (crypt_ret == CryptReturnCode.Success)
				{
					blob = new CoreBlob(encryptedObject);
				}
			}
			return blob;
		}

		/// <summary>
		/// This method serializes a certificate, which is given by an ICertificate-Data type, with a given Blobcreator.
		/// </summary>
		/// <param name="certificate">The Certificate-Data Type.</param>
		/// <param name="creator">The BlobCreator, which is used to serialize the certicate.</param>
		/// <returns>The BlobCreator containing the serialized certificate.</returns>
		private BlobCreator WriteObject(ICertificate certificate, BlobCreator creator)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}
			if (creator == null)
			{
				throw new ArgumentNullException("creator");
			}
			creator.SerializeString(certificate.CommonName);
			creator.SerializeString(certificate.Country);
			creator.SerializeString(certificate.State);
			creator.SerializeString(certificate.Location);
			creator.SerializeString(certificate.Organization);
			creator.SerializeString(certificate.OrganizationalUnit);
			creator.SerializeString(certificate.IssuerName);
			creator.SerializeString(certificate.Email);
			creator.SerializeString(certificate.AltName);
			creator.SerializeString(certificate.IssuerCountry);
			creator.SerializeString(certificate.IssuerState);
			creator.SerializeString(certificate.IssuerLocation);
			creator.SerializeString(certificate.IssuerOrganization);
			creator.SerializeString(certificate.IssuerOrganizationalUnit);
			creator.SerializeString(certificate.Version);
			creator.SerializeString(certificate.SerialNumber);
			creator.SerializeString(certificate.Algorithm);
			creator.SerializeString(certificate.Provider);
			creator.SerializeLong(certificate.ValidFrom.Ticks);
			creator.SerializeLong(certificate.ValidUntil.Ticks);
			// A length int always precedes the byte array, and the array is written only when that
			// length is non-zero; ReadObject relies on this pair to know whether to read the
			// array.
			var length = certificate.PublicCertificate != null ? certificate.PublicCertificate.Length : 0;
			creator.SerializeInt(length);
			if (length != 0)
			{
				creator.SerializeByteArrayExt(s_ArraySizeFieldLength, certificate.PublicCertificate);
			}
			length = certificate.PrivateKey != null ? certificate.PrivateKey.Length : 0;
			creator.SerializeInt(length);
			if (length != 0)
			{
				creator.SerializeByteArrayExt(s_ArraySizeFieldLength, certificate.PrivateKey);
			}
			creator.SerializeString(certificate.DomainComponent);

			// Serialize x509 extensions
			var extensionCollection = certificate.X509Extensions;
			// A null or empty extension list is written as count 0, so reading it back gives an
			// empty list rather than null.
			if (extensionCollection == null || extensionCollection.Count == 0)
			{
				creator.SerializeLong(0);
			}
			else
			{
				creator.SerializeLong(extensionCollection.Count);
				foreach (var extension in extensionCollection)
				{
					creator.SerializeByteArray(SerializeX509Extensions(extension));
				}
			}

			creator.SerializeString(certificate.MessageDigest);
			return creator;
		}

		/// <summary>
		/// Deserializes the fields of the certificate obtained from the BlobCreater.
		/// </summary>
		/// <param name="creator">The BlobCreator containing a serialized certificate.</param>
		/// <param name="versionNumber">Version number of the certificate.</param>
		/// <returns>An ICertificate of the deserialized object.</returns>
		private ICertificate ReadObject(BlobCreator creator, int versionNumber)
		{
			if (creator == null)
			{
				throw new ArgumentNullException("creator");
			}
			ICertificate certificate = OpenSslManager.CreateCertificateInstance(string.Empty, true);
			certificate.CommonName = creator.DeSerializeString();
			certificate.Country = creator.DeSerializeString();
			certificate.State = creator.DeSerializeString();
			certificate.Location = creator.DeSerializeString();
			certificate.Organization = creator.DeSerializeString();
			certificate.OrganizationalUnit = creator.DeSerializeString();
			certificate.IssuerName = creator.DeSerializeString();
			certificate.Email = creator.DeSerializeString();
			certificate.AltName = creator.DeSerializeString();
			certificate.IssuerCountry = creator.DeSerializeString();
			certificate.IssuerState = creator.DeSerializeString();
			certificate.IssuerLocation = creator.DeSerializeString();
			certificate.IssuerOrganization = creator.DeSerializeString();
			certificate.IssuerOrganizationalUnit = creator.DeSerializeString();
			certificate.Version = creator.DeSerializeString();
			certificate.SerialNumber = creator.DeSerializeString();
			certificate.Algorithm = creator.DeSerializeString();
			certificate.Provider = creator.DeSerializeString();
			certificate.ValidFrom = new DateTime(creator.DeSerializeLong());
			certificate.ValidUntil = new DateTime(creator.DeSerializeLong());
			int length = creator.DeSerializeInt();
			if (length > 0)
			{
				certificate.PublicCertificate = creator.DeSerializeByteArray(s_ArraySizeFieldLength);
			}
			length = creator.DeSerializeInt();
			if (length > 0)
			{
				certificate.PrivateKey = creator.DeSerializeByteArray(s_ArraySizeFieldLength);
			}
			// From here on, the read order must mirror exactly what each older version wrote;
			// skipping a field or reading one too many shifts every later value.
			if (versionNumber <= 14000001)
			{
				// Middle versions of the certificates serialized a binary message digest
				// but it was never used so the client should never have this bytes in their certificates
				length = creator.DeSerializeInt();
				if (length > 0)
				{
					creator.DeSerializeByteArray(s_ArraySizeFieldLength);
				}
			}
			// Versions below 14000000 carry two extra strings after the key data, which are read
			// and discarded.
			if (versionNumber < 14000000)
			{
				// The serialization prior to version 14000000 wrote things that no longer exist (private key length and a bool for evaluate or self sign)
				creator.DeSerializeString();
				creator.DeSerializeString();
			}
			// Every version older than the current one has one more string here that is read and
			// dropped.
			if (versionNumber < s_CurrentCertSerializeVersion)
			{
				creator.DeSerializeString();
			}
			// The domain component exists only in versions above 14000000; older blobs leave it
			// unset.
			if (versionNumber > 14000000)
			{
				certificate.DomainComponent = creator.DeSerializeString();
			}
			// Extensions and the message digest are read only for the current version, matching
			// the tail written by WriteObject.
			if (versionNumber >= s_CurrentCertSerializeVersion)
			{
				if (versionNumber >= s_CurrentCertSerializeVersion)
				{
					var numberExtensions = creator.DeSerializeLong();
					certificate.X509Extensions = new List<ICertificateExtension>();
					// The count was written as a long, and each extension follows in the layout
					// produced by SerializeX509Extensions.
					for (int i = 0; i < numberExtensions; i++)
					{
						certificate.X509Extensions.Add(DeSerializeX509Extensions(creator));
					}
				}
				certificate.MessageDigest = creator.DeSerializeString();
			}
			return certificate;
		}

		private ICertificateExtension DeSerializeX509Extensions(BlobCreator creator)
		{
			return new CertificateExtension
			{
				CertificateExtensionType = (ExtensionType)creator.DeSerializeInt(),
				IsCritical = creator.DeSerializeBool(),
				ConfigValue = creator.DeSerializeString(),
				Value = creator.DeSerializeString()
			};
		}

		private byte[] SerializeX509Extensions(ICertificateExtension extension)
		{
			var extensionCreator = new BlobCreator { Encode = true };
			extensionCreator.SerializeInt((int)extension.CertificateExtensionType);
			extensionCreator.SerializeBool(extension.IsCritical);
			extensionCreator.SerializeString(extension.ConfigValue);
			extensionCreator.SerializeString(extension.Value);
			return extensionCreator.ToByteArray();
		}

		/// <summary>
		/// Retrieves the attribute's value.
		/// </summary>
		/// <typeparam name="T">The attribute's type</typeparam>
		/// <param name="configObject">The ConfigObject.</param>
		/// <param name="name">The attribute's name.</param>
		/// <param name="assert">Raise assertion, when there is no attribute.</param>
		/// <returns>The attribute's value</returns>
		internal T GetAttrFromCfgObj<T>(IConfigObject configObject, string name, T defaultValue, bool assert = true)
		{
			if (configObject == null)
			{
				throw new ArgumentNullException("configObject");
			}
			AttributeAccessCode attrAccess = new AttributeAccessCode();
			T attrValue = configObject.AttributeAccess.GetAnyAttribute<T>(name, attrAccess, defaultValue);
			if (attrAccess.IsOkay)
			{
				return attrValue;
			}
			return defaultValue;
		}

		/// <summary>
		/// Adds an new attribute to the current ConfigObject.
		/// </summary>
		/// <typeparam name="T">The attribute's type</typeparam>
		/// <param name="configObject">The ConfigObject.</param>
		/// <param name="name">The attribute's name.</param>
		/// <param name="assert">Raise assertion, when attribute with this name already exists.</param>
		/// <returns>Worked or not.</returns>
		private bool AddAttrToCfgObj<T>(IConfigObject configObject, string name, T defaultValue, bool assert = true)
		{
			var addReturnCode = configObject.AttributeAccess.AddAnyAttribute(name, null, defaultValue, false, true);
			if (addReturnCode == 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Creates additional attributes when creating a certificate ConfigObject.
		/// </summary>
		/// <param name="certificate">The IConfigObject of the newly created Certificate</param>
		/// <param name="subType">The subtype</param>
		private void CreateAdditionalCertificateAttributes(IConfigObject certificate, string subType)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			//Subtype
			certificate.AttributeAccess.SetAnyAttribute<string>("Subtype", subType).IsOkay.Assert();
			// Attributes are added with add-only semantics, so running this on an existing
			// certificate keeps its values and only fills in missing ones.
			this.AddAttrToCfgObj<CoreBlob>(certificate, "Certificate", new CoreBlob(), false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesValidTo", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesCommonName", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesCountry", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesOrganization", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesIssuerName", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesIssuerCountry", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesIssuerOrganization", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePropertiesHasPrivateKey", "0", false);
			this.AddAttrToCfgObj<string>(certificate, "CryptoKeyType", "0", false);
			this.AddAttrToCfgObj<string>(certificate, "CertificatePublic", string.Empty, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificateFeatures", "0", false);
			this.AddAttrToCfgObj<string>(certificate, "CertificateCategory", "0", false);
			this.AddAttrToCfgObj<string>(certificate, "CertificateUsage", "0", false);
			this.AddAttrToCfgObj<string>(certificate, "CertificateChanged", "0", false);
			// certificate id, create it but not write it
			this.AddAttrToCfgObj<UInt32>(certificate, "CertificateID", 0, false);
			this.AddAttrToCfgObj<string>(certificate, "CertificateResponsibility", "0", false);
			int version;
			// A folder without ProjectVersionSecurity gives -2 to the new certificate.
			CoreAttributeAccess.GetAttribute(CertificateFolder, "ProjectVersionSecurity",
				"Siemens.Welrator.HwConfiguration.Model.IPersistentExpandoData", out version, -2, false);
			this.AddAttrToCfgObj<int>(certificate, "ProjectVersionSecurity", version, false);
		}

		private bool IsStringAttribute(IConfigObject configObject, string name)
		{
			if (configObject == null) { return false; }

			if (string.IsNullOrEmpty(name)) { return false; }

			var attrProperties = configObject.AttributeAccess.GetAttributeProperties(name);
			if (attrProperties == null) { return false; }

			if (!attrProperties.Type.Equals(typeof(string))) { return false; }

			return true;
		}

		private bool TryGetSettingValue<SettingValueT>(ISettingsService settingsService, string settingId, ref SettingValueT value)
		{
			// The setting is read only when it exists; otherwise the caller's value stays
			// untouched.
			if (settingsService == null || !settingsService.SettingExists(settingId)) { return false; }

			value = settingsService.GetValue<SettingValueT>(settingId);
			return true;
		}

		private ICoreObject GetFolder(ICoreObject folder, string subtype)
		{
			if (folder != null)
			{
				var coreObjects = folder.GetLinkedObjects(SecurityNgElementData.Children);
				foreach (var coreObject in coreObjects)
				{
					var coreAttributes = coreObject.GetAttributeSet(typeof(ICoreAttributes), false) as ICoreAttributes;
					if (coreAttributes != null && coreAttributes.Subtype == subtype)
					{
						return coreObject;
					}
				}
			}
			return null;
		}

		private ICoreObjectCollection GetChildren(ICoreObject parentElement)
		{
			if (parentElement == null)
			{
				return null;
			}
			// Canceled links are included, so the result can hold children that other lookups
			// would skip.
			return parentElement.GetLinkedObjects(Siemens.Welrator.HwConfiguration.SecurityNg.Model.SecurityNgElementData.Children, GetLinkedObjectsFlags.IncludeCanceledLinks);
		}

		private void WriteModificationTime(IConfigObject configObject)
		{
			var currUtcTime = DateTime.UtcNow;
			if (configObject != null)
			{
				SetAttrOfCfgObj<DateTime>(configObject, "ModifiedTime", currUtcTime, false);
			}
			var securityFolder = CertificateFolder;
			if (securityFolder == null) { return; }
			// The certificate folder's modification time is set to the same UTC instant as the
			// certificate, so both show one change time.
			var parentAttributes = securityFolder.GetAttributeSet(typeof(ICoreAttributes), false) as ICoreAttributes;
			if (parentAttributes == null) { return; }
			parentAttributes.ModifiedTime = currUtcTime;
		}

		#endregion private helper methods
	}
}
