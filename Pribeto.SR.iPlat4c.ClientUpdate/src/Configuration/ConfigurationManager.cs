using System.Linq;

namespace Pribeto.SR.iPlat4c.Configuration
{
    /// <summary>
    /// This class allows accessing the IPLAT4C.XML variables for a project.
    /// </summary>
    public abstract class ConfigurationManager
    {
        private static Project project;

        /// <summary>
        /// Read IPLAT4C.XML of the main directory.
        /// </summary>
        /// <returns>Project</returns>
        public static Project GetCurrentProject()
        {
            // The first Project created is cached and returned for every later call.
            if (project == null)
                project = new Project();

            return project;
        }


        /// <summary>
        /// Read IPLAT4C.XML file from the given path.
        /// </summary>
        /// <param name="xmlFileName">XML full path and filename</param>
        /// <returns>Project</returns>
        public static Project GetCurrentProject(string xmlFileName)
        {
            // The path is used only when nothing is cached; after either overload has run,
            // xmlFileName is ignored.
            if (project == null)
                project = new Project(xmlFileName);

            return project;
        }
    }//class
}//namespace
