/*
 * Holds one Update per section of an update INI file, loading each with Read at construction, and
 * lets callers count, index, enumerate and add entries. GetUpdate looks up a single section by
 * name without building a list.
 */
using System;
using System.Collections;
using VnlUtilsNET;

namespace SelfUpdaterLib
{

    public class UpdateList : IEnumerable
    {
        //
        //  Members
        //
        private ArrayList updates = new ArrayList();

        //
        //  Constructors
        //

        public UpdateList(string updateIni)
        {
            // Each section name is treated as one update. A null result leaves the list empty.
            string[] sections = IniUtils.GetSectionNames(updateIni);
            if (sections != null)
            {
                foreach (string section in sections)
                {
                    Update update = new Update(section, updateIni);
                    update.Read();
                    updates.Add(update);
                }
            }
        }

        //
        //  Public Properties
        //

        public int Count
        {
            get
            {
                return updates.Count;
            }
        }
        public Update this[int index]
        {
            get
            {
                // Index errors are raised by ArrayList. The cast assumes only Update objects were
                // added, and the shown code adds nothing else.
                return (Update)updates[index];
            }
        }

        //
        //  Public Methods
        //

        public void Add(Update update)
        {
            updates.Add(update);
            // Write saves all keys to the file the Update was constructed with, which need not be
            // the file this list was loaded from.
            update.Write();
        }

        public IEnumerator GetEnumerator()
        {
            return updates.GetEnumerator();
        }

        //
        //  Static Methods
        //

        public static Update GetUpdate(string revision, string updateIniFile)
        {
            Update u = null;

            string[] sections = IniUtils.GetSectionNames(updateIniFile);
            if (sections != null)
            {
                foreach (string section in sections)
                {
                    // CompareTo is culture-sensitive. The first matching section wins, and null is
                    // returned when none matches or no sections are returned.
                    if (section.CompareTo(revision) == 0)
                    {
                        u = new Update(section, updateIniFile);
                        u.Read();
                        break;
                    }
                }
            }

            return u;
        }
    }
}
