using System;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Name, description, id and dates of a system; for a virtual controller also the paths of its
    /// system.xml and settings file.
    /// </summary>
    public class SystemInfo
    {
        public SystemInfo()
        {
        }

        public SystemInfo(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public SystemInfo(string name, string description, DateTime creationTime, DateTime lastModifiedTime, string id)
            : this(name, description)
        {
            CreationTime = creationTime;
            LastModifiedTime = lastModifiedTime;
            Id = id;
        }

        public SystemInfo(string name, string description, DateTime creationTime, DateTime lastModifiedTime, string id, string sysXmlPath, string settingsPath)
            : this(name, description, creationTime, lastModifiedTime, id)
        {
            SystemXMLPath = sysXmlPath;
            SettingsPath = settingsPath;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        /// <summary>
        /// Null when the system was not read from the controller.
        /// </summary>
        public DateTime? CreationTime { get; set; }
        public DateTime? LastModifiedTime { get; set; }
        public string SystemXMLPath { get; set; }
        public string SettingsPath { get; set; }
    }
}
