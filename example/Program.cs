// Does the front application's part: starts the plugin on the stand-in with the data folder given, raises
// each change read from standard input ("{Notification} {json}", one a line), then stops the plugin.
using System;
using System.Threading;
using Plugin.App;
using Resto.Front.Api;

var front = new FrontApplication(args[0]);
using (new Bootstrapper(front.NotificationService, front, front))
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var parts = line.Split(' ', 2);
        front.Raise(parts[0], parts[1]);
        // The plugin saves on the thread pool: give each save time to finish, as between a till's changes.
        Thread.Sleep(200);
    }
}
