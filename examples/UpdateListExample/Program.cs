using System;
using Pribeto.SR.iPlat4c.ClientUpdate;
using Pribeto.SR.iPlat4c.Shell.Core;
using Pribeto.SR.iPlat4c.UpdateList;

namespace UpdateListExample
{
    /// <summary>
    /// UpdateListExample.exe serverAssembliesFolder clientFolder
    /// Makes FileVersion.xml for the server's Assemblies folder, then lists what the client folder
    /// (whose UserConfig\IPLAT4C.xml names the update server) must download and delete.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("UpdateListExample.exe serverAssembliesFolder clientFolder");
                return 1;
            }
            new FileVersion(args[0]).Create();
            Console.WriteLine("made {0}FileVersion.xml", new FileVersion(args[0]).BaseDirectory);

            UpdateFilesList.ClientXmlFileDirectory = args[1];
            try
            {
                foreach (FileVersionInfo file in UpdateFilesList.Get())
                    Console.WriteLine("{0}\t{1}", file.LastWriteTime, file.Name);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 2;
            }
        }
    }
}
