namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel
{
    using System;

    /// <summary>
    /// Action list
    /// </summary>
    [Serializable]
    public class ActionList
    {
        /// <summary>
        /// Action list Id
        /// </summary>
        public int id;

        /// <summary>
        /// Action list description
        /// </summary>
        public string description;

        /// <summary>
        /// Commands
        /// </summary>
        public string commands;

        /// <summary>
        /// Returns the Id
        /// </summary>
        /// <param name="dbfield">Database field</param>
        /// <returns>Id</returns>
        public static int GetId(string dbfield)
        {
            // Expects the form "id:" with nothing after the colon; for example "12:" gives 12.
            string[] parts = dbfield.Split(':');
            if (parts.Length != 2)
            {
                // return error value
                return -1;
            }

            // Any text after the colon is treated as an error, so "12:3" gives -1.
            if (parts[1] != string.Empty)
            {
                // return error value
                return -1;
            }

            // A non-numeric id leaves the result at 0 rather than -1, so 0 also means the parse
            // failed.
            int.TryParse(parts[0], out int id);
            return id;
        }
    }
}
