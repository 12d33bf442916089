/*
 * Holds the login and online connection settings and makes them savable under the file name
 * Login.conf. OnlineOption is a serializable bag of flags and values. LoginOptionData wraps one
 * OnlineOption and writes it with custom ISerializable hooks, next to two version values.
 * LoginOption is the Savable front end: it hands that data object out for saving and swaps in a
 * loaded one.
 */
using WelroLor;
using Rendavio;
using UnityEngine;
using System;
using System.Runtime.Serialization;


namespace WelroLor
{
    /// <summary>
    /// Marked Serializable so that LoginOptionData can store the whole object as one value under a
    /// single key.
    /// </summary>
    [Serializable]
    public class OnlineOption
    {
        public bool Online = false;
        public bool LogRequest = false;

        public int UbiserviceDebugProfileIndex = 0;     //ubiservice Debug profile index
        public bool IsUsingProxy = false;               //proxy
        public bool IsUsingHouston = true;              //houston
        public bool IsUsingUbiservices = true;          //ubiservice
        public bool IsUsingRendezVous = true;           //rendez-vous
        public bool IsUsingAutoLogin = true;            //autoLogin
        public int ConnectionMode = 1;
        public int SandboxIndex = 2;

        public string ProxyName = "proxy.corp.example:3128";
    }



    [Serializable]
    public sealed class LoginOptionData : SavableData, ISerializable
    {
        /// <summary>
        /// Types and Fields keep the key name and the declared type of the single stored entry
        /// together, so GetObjectData and the loading constructor use the same pair.
        /// </summary>
        private static class Types
        {
            public static readonly Type Online = typeof(OnlineOption);
        };

        private static class Fields
        {
            public const string Online = "Online";
        };

        public OnlineOption m_online = new OnlineOption();

        /// <summary>
        /// Compared with the version string read back in the loading constructor to decide how
        /// m_online is filled.
        /// </summary>
        private const string m_currentVersion = "0";

        public LoginOptionData()
        {
        }

        /// <summary>
        /// Load
        /// </summary>
        public LoginOptionData(SerializationInfo info, StreamingContext context)
        {
            // Walks every stored entry instead of calling GetValue by name for the version values.
            // A missing version entry then leaves its field unchanged instead of raising
            // SerializationException.
            var enumerator = info.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SerializationEntry current = enumerator.Current;
                switch (current.Name)
                {
                    case VersionField:
                        m_versionAtSave = (string)current.Value;
                        break;
                    case SaveVersionField:
                        m_saveVersion = (int)current.Value;
                        break;
                    default:
                        break;
                }
            }

            if (m_versionAtSave != m_currentVersion)
            {
                m_online = (OnlineOption)info.GetValue(Fields.Online, Types.Online);
            }
            else
            {
                m_online = new OnlineOption();
            }
        }

        /// <summary>
        /// Writes the two version values and the whole OnlineOption under Fields.Online. The
        /// loading constructor must read back the same names.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(VersionField, m_versionAtSave);
            info.AddValue(SaveVersionField, m_saveVersion);
            info.AddValue(Fields.Online, m_online, Types.Online);
        }


    }


    [Serializable]
    [SavableFileName("Login.conf", true)]
    public class LoginOption : Savable
    {
        public LoginOption()
            : base()
        {
        }

        /// <summary>
        /// Created up front so that OnlineOption returns usable options before any load has
        /// happened.
        /// </summary>
        private LoginOptionData m_data = new LoginOptionData();

        public OnlineOption OnlineOption
        {
            get { return m_data.m_online; }
        }

        public override SavableData GetSavableObject()
        {
            return m_data;
        }

        /// <summary>
        /// Replaces the data object wholesale, so later OnlineOption reads return the loaded
        /// object's options. Passing any other SavableData subtype makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public override void SetupFromSavableObject(SavableData source)
        {
            m_data = (LoginOptionData)source;
        }
    }
}
