// Stand-in launcher: starts the MainLauncher activity and prints the screen after each input line.
using Android.App;

Device.Launch();
System.Console.WriteLine(Device.Screen());
for (string line; (line = System.Console.ReadLine()) != null;)
{
    Device.Input(line);
    System.Console.WriteLine("\n" + Device.Screen());
}
