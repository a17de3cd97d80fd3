/*
 * Holds a parsed relkey: its header info plus its groups in file order. Reading is delegated to
 * RelkeyReader, which creates the object and fills it through AddGroup and Info.
 */
using System.Collections.Generic;
using System.IO;

namespace AddOptConverterLib
{
    public class Relkey
    {
        private RelkeyInfo info;
        private readonly List<RelkeyGroup> groupList = new List<RelkeyGroup>();

        /// <summary>
        /// Opens the file read-only and closes it once parsing returns; directory-not-found and
        /// file-not-found exceptions reach the caller.
        /// </summary>
        public static Relkey ReadFrom(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return ReadFrom(stream);
                }
            }
            catch (DirectoryNotFoundException e)
            {
                throw e;
            }
            catch (FileNotFoundException e)
            {
                throw e;
            }
        }

        public static Relkey ReadFrom(Stream stream)
        {
            return RelkeyReader.ReadRelkey(stream);
        }

        public IEnumerable<RelkeyGroup> Groups => groupList;

        public void AddGroup(RelkeyGroup group)
        {
            groupList.Add(group);
        }

        /// <summary>
        /// The getter never returns null, because a missing or null value is replaced with a fresh
        /// RelkeyInfo on first read.
        /// </summary>
        public RelkeyInfo Info { get { return info ?? (info = new RelkeyInfo()); } set { info = value; } }
    }
}
