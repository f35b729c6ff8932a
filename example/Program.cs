// The start: runs the game server's stand-in on a free loopback port, builds the scene and plays
// the lines typed on standard input until it ends.
using System;

int port = game_server.free_port();
game_server server = new game_server(port);
server.start();
Environment.SetEnvironmentVariable("WEB_BASE_URL", "http://127.0.0.1:" + port);

Scene scene = new Scene();
Console.WriteLine("Type OBJECT METHOD [ARGUMENT], wait SECONDS or inspect COMPONENT; end with Ctrl+D.");
string line;
while ((line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + line);
    }
    Console.Write(scene.play_line(line));
}
server.stop();
