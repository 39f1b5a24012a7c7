// Stand-in for the Android head's MainActivity: starts the real App on the phone stand-in and
// shows it as text. Settings: MINT_API_URL, MINT_PHONE_DATA, MINT_GPS, MINT_GPS_OFF.
using System;
using System.IO;

namespace Mint.Phone
{
    public static class Program
    {
        public static void Main()
        {
            var apiUrl = Environment.GetEnvironmentVariable("MINT_API_URL");
            var dataFolder = Environment.GetEnvironmentVariable("MINT_PHONE_DATA");
            var phone = new PhoneApp(
                string.IsNullOrEmpty(dataFolder) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mint-phone") : dataFolder,
                string.IsNullOrEmpty(apiUrl) ? "http://127.0.0.1:5080/api/" : apiUrl);
            phone.Answer = alert =>
            {
                while (true)
                {
                    Console.Write("(y/n) ");
                    var answer = Console.ReadLine()?.Trim();
                    if (answer == null || answer == "n")
                        return false;
                    if (answer == "y")
                        return true;
                }
            };
            phone.Start();
            while (true)
            {
                Console.WriteLine();
                Console.WriteLine(phone.Show());
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                    return;
                phone.Input(line);
            }
        }
    }
}
