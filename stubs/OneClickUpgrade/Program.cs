// Stand-in for the modem maker's firmware upgrade tool, which can't be had: it records that it ran,
// in a line of OneClickUpgrade.log beside it, and exits 0.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OneClickUpgrade.log"),
            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " OneClickUpgrade ran\n");
    }
}
