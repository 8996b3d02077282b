// Stand-in for the phone: the console that shows the app's screen and reads the user's touches, one command a line.
using System;

namespace AgriIot.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var phone = Phone.Start();
            Console.Write(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                Console.Write(phone.Run(line));
            }
            return 0;
        }
    }
}
