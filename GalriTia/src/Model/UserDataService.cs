using System.IO;
using System.Xml.Serialization;
using Utilities;

namespace GalriTia.Model
{
    /// <summary>
    /// Keeps UserData as an XML file in the per-user data folder, so the user's choices outlast
    /// the session.
    /// </summary>
    public class UserDataService : IUserDataService
    {
        private const string UserDataFileName = "UserData.xml";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(UserData));

        /// <summary>
        /// A new UserData, with every field at its default, while no file has been written.
        /// </summary>
        public UserData Read()
        {
            var filePath = GetFilePath();
            if (!File.Exists(filePath))
            {
                return new UserData();
            }

            using (var stream = File.OpenRead(filePath))
            {
                return (UserData)Serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Replaces the whole file with the given data.
        /// </summary>
        public void Write(UserData userData)
        {
            using (var stream = File.Create(GetFilePath()))
            {
                Serializer.Serialize(stream, userData);
            }
        }

        private static string GetFilePath()
        {
            return Path.Combine(new ApplicationInfo().GetJallenexAppDataPath(), UserDataFileName);
        }
    }
}
