// The host's part, as the game and BepInEx play it: creates the players (two unless a number is
// given), loads the plugin (Awake, then Start), starts a run, then submits each line of standard
// input to the game console; the run plays a second before the first line and after each line.
using RoR2;
using UnityEngine;

int players = args.Length > 0 ? int.Parse(args[0]) : 2;
for(int i = 0; i < players; i++) {
    PlayerCharacterMasterController.CreatePlayer("Player" + (i + 1), new Vector3(i * 3f, 0f, 0f));
}

new GameObject("BepInEx_Manager").AddComponent<ChampionsRingCore.ChampionsRingCore>();
PlayerLoop.Frame();

Run run = new Run(20201214UL);
run.Start();

PlaySecond();
string line;
while((line = System.Console.ReadLine()) != null) {
    RoR2.Console.instance.SubmitCmd(PlayerCharacterMasterController.instances[0].networkUser, line);
    PlaySecond();
}

// One second: 50 fixed updates.
void PlaySecond()
{
    for(int i = 0; i < 50; i++) {
        run.FixedUpdate();
    }
}
