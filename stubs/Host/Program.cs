// Start of the app on the platform stand-in: creates the real App, prints what the screen holds a few
// seconds after start, and again after each line typed. A line may first touch the screen:
//   tap KEY          taps the view whose x:Name, ClassId or text is KEY
//   type NAME TEXT   types TEXT into the Entry or Editor whose x:Name is NAME
using System;
using System.Threading;
using Host;
using PrivaLor;

App app = HostPlatform.Start();
Thread.Sleep(3000);
string line = "";
do
{
    string[] words = line.Split(' ', 3);
    if (words[0] == "tap" || words[0] == "type")
    {
        string key = words[0] == "tap" ? line.Substring(4) : words[1];
        HostPlatform.Current.Invoke(() =>
        {
            Xamarin.Forms.Element element = Screen.Find(app, key);
            if (element == null)
                Console.WriteLine("Nothing on the screen is called " + key);
            else if (words[0] == "tap")
                Screen.Tap(element);
            else
                Screen.Type(element, words.Length > 2 ? words[2] : "");
        });
        Thread.Sleep(1000);
    }
    Console.WriteLine(HostPlatform.Current.Invoke(() => Screen.Show(app)));
}
while ((line = Console.ReadLine()) != null);
