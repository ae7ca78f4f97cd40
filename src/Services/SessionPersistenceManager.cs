using SoltaRel.Common;
using SoltaRel.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;

namespace SoltaRel.Services
{
    /// <summary>
    /// class to help keep track of session on local storage
    /// </summary>
    internal class SessionPersistenceManager
    {
        //member var
        /// <summary>
        /// singleton instance of session persistence manager
        /// </summary>
        static SessionPersistenceManager _instance = new SessionPersistenceManager();

        /// <summary>
        /// Base directory for the session store
        /// </summary>
        public const string BaseDir = "Talvivik";

        /// <summary>
        /// Constructor
        /// </summary>
        private SessionPersistenceManager()
        {
            WindowsStorage.CreateDirectoryIfNotFound(BaseDir);
        }

        //properties
        /// <summary>
        /// singleton instance of session persistence manager
        /// </summary>
        public static SessionPersistenceManager Current
        {
            get
            {
                //if not already set, set it
                if (_instance == null)
                {
                    _instance = new SessionPersistenceManager();
                }

                return _instance;
            }
        }

        //methods
        /// <summary>
        /// Used simply to ensure that the constructor gets initiated.
        /// </summary>
        public void DummyInitiator()
        {
            Debugger.Log("Calling initialize SessionPersistenceManager.");
        }
        /// <summary>
        /// Get a list of saved sessions
        /// </summary>
        /// <returns></returns>
        public static async Task<List<Session>> GetAll()
        {
            return await WindowsStorage.GetAll<Session>(BaseDir, Session.FilePrefix);
        }

        /// <summary>
        /// Get the latest session saved.
        /// </summary>
        /// <returns>Null or a session</returns>
        public static async Task<Session> GetLatest()
        {
            string[] filenames = await WindowsStorage.GetAllFileNames(BaseDir, Session.FilePrefix);
            if (filenames.Length > 0)
            {
                Debugger.Log("Latest:" + filenames[filenames.Length - 1]);
                return await WindowsStorage.Get<Session>(BaseDir, filenames[filenames.Length - 1]);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Saves a session
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static async Task Save(Session session)
        {
            session.EndTime = DateTime.Now;

            // save the session
            WindowsStorage.Save(BaseDir, session.StoreName, session);

            // clean up old sessions
            await EnforceMaxSessionsStored();
        }

        /// <summary>
        /// Deletes a session from storage.
        /// </summary>
        /// <param name="storeName">Name of the session to delete.</param>
        /// <returns></returns>
        public static async Task Delete(string storeName)
        {
            Debugger.Log("Delete StoreName:" + storeName);
            await WindowsStorage.Delete(BaseDir, storeName);
        }

        /// <summary>
        /// Gets all the sessions in storage as raw bytes
        /// </summary>
        /// <returns></returns>
        public static async Task<List<Session>> GetSessionsFromBinary()
        {
            List<Session> sessions = new List<Session>();

            // get all sessions in storage
            string[] filenames = await WindowsStorage.GetAllFileNames(BaseDir, Session.FilePrefix);

            // convert
            string filename;
            byte[] data;
            for (int i = 0; i < filenames.Length; i++)
            {
                filename = filenames[i];
                data = await WindowsStorage.GetBinaryData(BaseDir, filename);
                sessions.Add(WindowsStorage.ConvertBinaryData<Session>(data));
            }

            return sessions;
        }

        /// <summary>
        /// Removes old data from storage i.e. storage cannot exceed PersistedSettings.MaxSessionsStored
        /// </summary>
        /// <returns></returns>
        private static async Task EnforceMaxSessionsStored()
        {
            string[] filenames = await WindowsStorage.GetAllFileNames(BaseDir, Session.FilePrefix);

            // if we have more than the maximum, we need to clean up
            if (filenames.Length > PersistedSettings.MaxSessionsStored)
            {
                for (int i = 0; i < filenames.Length - PersistedSettings.MaxSessionsStored; i++)
                {
                    string filename = filenames[i];
                    Debugger.Log("EnforceMaxSessionsStored. Remove:" + filename);

                    // delete the session
                    await WindowsStorage.Delete(BaseDir, filename);
                }
            }
        }
    }
}
