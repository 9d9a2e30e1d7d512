// Plays Unity's part for the game's opening: see Opening.
Opening.Run(System.Console.WriteLine);
