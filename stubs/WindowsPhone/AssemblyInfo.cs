// The licence stand-in's full licence is for the tests' own calls only.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PhotoCam3D.Tests")]
