using System;
using UnityEngine;

namespace IXRANEX.Example
{
    public static class Program
    {
        public static void Main()
        {
            Host.PlayFrame();
            Console.WriteLine($"Frame {Time.frameCount} played.");
        }
    }
}
