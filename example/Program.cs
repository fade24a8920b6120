/*
 * Starts the example game and prints each step. It then prints the types of the world state and
 * its Parent, and exits 0 only if the game started.
 */
using System;

namespace IXRANEX.Example
{
    public static class Program
    {
        public static int Main()
        {
            var gameManager = ExampleHost.StartGame(step => Console.WriteLine($"[example] {step}"));
            Console.WriteLine($"[example] world state: {gameManager.WorldState.GetType().Name} (child of {gameManager.WorldState.Parent.GetType().Name}), game started: {gameManager.IsGameStarted()}");
            return gameManager.IsGameStarted() ? 0 : 1;
        }
    }
}
