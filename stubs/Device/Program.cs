// Device stand-in: starts the app on the phone stand-in and reads the user's commands from
// standard input, typed or piped; after each one it prints the screen.
using Sayim.DeviceStandIn;

var folder = args.FirstOrDefault()
    ?? Environment.GetEnvironmentVariable("SAYIM_DATA")
    ?? Path.Combine(Environment.CurrentDirectory, "cihaz-verisi");

Console.WriteLine($"Sayım — cihaz yerine konsol. Uygulama verisi: {folder}");
Console.WriteLine("Komutlar: type N metin | tap N | enter N [metin] | check N | back | wait S | uyarı cevabı | exit");
var phone = new Phone(folder);
Console.WriteLine(phone.Screen);
string? line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim() == "exit") break;
    if (line.Trim().Length == 0) continue;
    Console.WriteLine("> " + line);
    Console.WriteLine(phone.Do(line));
}
