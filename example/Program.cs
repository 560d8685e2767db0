// The start: plays Unity's part for HexGame on the stand-in's player loop. Commands come one a line
// on standard input; after each, one second of frames runs and the screen is printed as text.
using HexGame.Example;

int level = 1;
if (args.Length > 0 && !(int.TryParse(args[0], out level) && level >= 1 && level <= Scene.LevelCount))
{
    Console.WriteLine($"usage: dotnet run --project example -- [1..{Scene.LevelCount}]");
    return 1;
}

var scene = new Scene(level);
Console.Write(scene.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    if (!scene.Do(line))
    {
        Console.WriteLine(Scene.Usage);
        continue;
    }

    scene.Run();
    Console.Write(scene.Screen());
}

return 0;
