/*
 * Attribute naming a savable type's file; the full path joins Application.persistentDataPath and
 * the name whenever an attribute instance is built.
 */
using System;
using UnityEngine;

namespace Rendavio
{
	public class SavableFileNameAttribute : System.Attribute
	{
		public readonly string m_fileName;
		public readonly string m_filePath;
		public readonly bool m_noBackupIOS;

		public SavableFileNameAttribute(string fileName, bool noBackupIOS = true)
		{
			m_fileName = fileName;
			m_filePath = Application.persistentDataPath + "/" + fileName;
			m_noBackupIOS = noBackupIOS;
		}
	}
}
