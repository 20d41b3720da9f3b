using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Engine.DataAccessSystem
{
	[Serializable]
	public class DOCloudedSteam : DOClouded
	{
		/// <summary>
		/// Both transforms are built once here and used by every Read and Write of this object.
		/// </summary>
		public DOCloudedSteam(DataAccessManager manager, string filePath)
			: base(manager)
		{
			// Create crypto algos
			m_desProvider = new DESCryptoServiceProvider();
			m_decryptor	= m_desProvider.CreateDecryptor(key, iv);					;
			m_encryptor	= m_desProvider.CreateEncryptor(key, iv);					;
			// Keep file path
			m_filePath = filePath;
		}

		public override void Read()
		{
			OnEventInternal(DataObjectEvent.ReadStart, true);

			bool success = true;

			// Only authority can write/read from steam
			if (m_manager.GetAuthority())
			{
				// Read file
				if (!string.IsNullOrEmpty(m_filePath) && File.Exists(m_filePath))
				{
					BinaryFormatter bf = new BinaryFormatter();
					FileStream file = File.Open(m_filePath, FileMode.Open, FileAccess.Read);
					CryptoStream cs = new CryptoStream(file, m_decryptor, CryptoStreamMode.Read);

					try
					{
						m_dataBlob = (DataBlob)bf.Deserialize(cs); // bytes -> decryption layer -> deserialize -> data blob
					}
					catch (Exception)
					{
						// There's an exception when deserializing saved file, file corrupt, discard it
						success = false;
						// Yes leads to OnOverwriteCorruptSaveData and Retry to
						// OnKeepCorruptSaveData. Either way this read reports failure.
						UI.PopupSystem.TriggerError(99, EErrorId.CorruptSaveData,
							"lng_yes", UI.UiInput.EInputType.A, new UiCommon.SimpleCallback(OnOverwriteCorruptSaveData),
							"lng_retry", UI.UiInput.EInputType.B, new UiCommon.SimpleCallback(OnKeepCorruptSaveData));

						// An empty blob replaces the unreadable data, so later property reads
						// still find a blob.
						m_dataBlob = new DataBlob();
					}

					cs.Close();
					file.Close();
				}
			}

			// Only a corrupt file reports failure. A missing file, an empty path or a
			// non-authority side all finish with success.
			OnEventInternal(DataObjectEvent.ReadFinish, success);
		}
		
		public override void Write()
		{
			OnEventInternal(DataObjectEvent.WriteStart, true);

			// Only authority can write to file
			if (m_manager.GetAuthority())
			{
				// Write to file
				if (!string.IsNullOrEmpty(m_filePath))
				{
					// Create Directory if it does not exist
					Directory.CreateDirectory(Path.GetDirectoryName(m_filePath));

					BinaryFormatter bf = new BinaryFormatter();
					// FileMode.Create truncates any existing save before the new data is
					// serialized.
					FileStream file = File.Open(m_filePath, FileMode.Create, FileAccess.ReadWrite);
					CryptoStream cs = new CryptoStream(file, m_encryptor, CryptoStreamMode.Write);

					bf.Serialize(cs, m_dataBlob);

					// The crypto stream closes first so its final padded block is flushed before
					// the file closes.
					cs.Close();
					file.Close();
				}
			}

			// Success is always reported here. IO or serialization exceptions propagate instead of
			// being reported.
			OnEventInternal(DataObjectEvent.WriteFinish, true);
		}
		
		public override void Delete()
		{
			// Only authority can write/read from steam
			if (!m_manager.GetAuthority())
			{
				return;
			}

			// Delete the save file
			if (!string.IsNullOrEmpty(m_filePath))
			{
				File.Delete(m_filePath);
			}
		}

		/// <summary>
		/// This layer never reports a desync.
		/// </summary>
		public override bool ComputeSyncStatus()
		{
			// Already sync'ed, nothing to do
			return true;
		}

		#region Callbacks
		private void OnOverwriteCorruptSaveData()
		{
			// Listeners see an empty, successful read. Write then saves the empty blob left by the
			// failed Read.
			OnEventInternal(DataObjectEvent.ReadStart, true);
			Delete();
			OnEventInternal(DataObjectEvent.ReadFinish, true);
			Write();
		}

		private void OnKeepCorruptSaveData()
		{
			// Rereads the same file. If it is still corrupt, the popup is raised again.
			Read();
		}
		#endregion

		// Cloud DES crypting/uncrypting algorithm (placeholder values, supply the real key and iv)
		private byte[] key = new byte[8] { 0x10, 0x21, 0x32, 0x43, 0x54, 0x65, 0x76, 0x87 };
		private byte[] iv = new byte[8] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

		DESCryptoServiceProvider m_desProvider;
		ICryptoTransform m_decryptor;
		ICryptoTransform m_encryptor;

		// Persist of the path to write data to during lifecycle
		private string m_filePath;
	}
}
