[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("EI.Tests")]
