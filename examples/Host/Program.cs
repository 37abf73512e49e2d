// The host's part, as BepInEx does it in the game: load the plugin (Awake), then the add-ons that load after it, then Start.
using System;
using System.IO;
using BepInEx.Bootstrap;

string dir = AppContext.BaseDirectory;
Chainloader.Start(new[] { Path.Combine(dir, "RoundsPatchworkPlus.dll") }, new[] { Path.Combine(dir, "Addons.dll") });
