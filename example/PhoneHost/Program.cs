// The example that plays the phone: it starts PhotoCam3D as the phone would, on the stand-in of stubs/WindowsPhone,
// and takes taps as commands, one a line, from standard input; after each it prints the screen.
//   dotnet run --project example/PhoneHost -- [camera-folder]
// Commands: tap TEXT | shutter | back | pivot N | pick NAME N | rotate ORIENTATION (as LandscapeRight).
// A message box that asks OK or Cancel takes the next line, ok or cancel. Images shown are written to screen/NAME.jpg,
// saved pictures to pictures/. At the end of input the app closes, as Back on its first page would.
using System;
using Microsoft.Phone.Controls;
using WindowsPhone;

Phone.CameraFolder = args.Length > 0 ? args[0] : null;
Phone.ScreenFolder = "screen";
Phone phone = Phone.Launch(typeof(PhotoCam3D.App));
Console.WriteLine(phone.Screen());
string line;
while (!phone.IsClosed && (line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) { continue; }
    Console.WriteLine("> " + line.Trim());
    try
    {
        switch (words[0])
        {
            case "tap": phone.Tap(string.Join(" ", words, 1, words.Length - 1)); break;
            case "shutter": phone.PressShutterKey(); break;
            case "back": phone.Back(); break;
            case "pivot": phone.SelectPivot(int.Parse(words[1])); break;
            case "pick": phone.Pick(words[1], int.Parse(words[2])); break;
            case "rotate": phone.Rotate(Enum.Parse<PageOrientation>(words[1])); break;
            default: Console.WriteLine("unknown command: " + words[0]); continue;
        }
    }
    catch (Exception e) when (!phone.IsClosed)
    {
        Console.WriteLine("error: " + e.Message);
        continue;
    }
    if (!phone.IsClosed) { Console.WriteLine(phone.Screen()); }
}
phone.Close();
