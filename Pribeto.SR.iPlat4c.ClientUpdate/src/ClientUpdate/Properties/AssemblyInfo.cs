[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ClientUpdate.Tests")]
