// The assets the scenes share: the game's settings (ScriptableObjects), the prefabs it spawns by name or holds in
// inspector fields, and what Resources serves (the player prefab, the network SOA variables, the prefab registry).
// They are built as assets (EngineHost.MakeAsset): outside every scene, never woken; Instantiate makes live copies.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zalritor.Net.Colyseus;
using static Zalritor.Example.Kit;

namespace Zalritor.Example
{
    static class Prefabs
    {
        public const string MapName = "Arena", PlayerPrefabName = "NetPlayer";
        public static GameSettings Settings;
        public static LobbySettings Lobby;
        public static GameObject NetPlayer, RoomBtn, LeaderBtn, MsgBtn, ResultRow, FlagIcon, SkidChunk;
        public static Button ReportRow, ConfirmRow;

        public static void Make(string host, double roundSeconds) => EngineHost.MakeAsset(() => { Build(host, roundSeconds); return (Object)null; });

        static void Build(string host, double roundSeconds)
        {
            var map = ScriptableObject.CreateInstance<MapInfo>();
            map.name = MapName;
            map.netVersion = 1;

            Lobby = ScriptableObject.CreateInstance<LobbySettings>();
            Lobby.defaultReticle = Kit.Sprite("Reticle");
            Lobby.flagSprites = new[] { Kit.Sprite("XX"), Kit.Sprite("US"), Kit.Sprite("GB"), Kit.Sprite("DE"), Kit.Sprite("FR") };

            var s = Settings = ScriptableObject.CreateInstance<GameSettings>();
            s.title = s.displayTitle = "Zalritor";
            s.phpFolder = "php";
            s.host = host;
            s.allowedDomains = new[] { "127.0.0.1" };
            s.totalTimePerRound = s.editorTimePerRound = roundSeconds;
            s.maps = new[] { map };
            s.carPrefabs = new[] { Car("Car1", 1200), Car("Car2", 900) };
            s.reqLevelCars = new[] { 0, 0 };
            s.reqRankCars = new[] { 0, 0 };
            s.carLevelOrder = new[] { 1, 2 };
            s.playerInfoTagPrefab = InfoTag();
            s.dmgTxtPrefab = Mesh(null, "DmgTxt").gameObject;
            s.bulletLayerMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ground");
            s.dmgDistPow = 1;

            NetPlayer = Root(PlayerPrefabName);
            NetPlayer.Add<Player>();
            NetPlayer.Add<RecPlayer>();
            NetPlayer.Add<HackOff>();
            var view = NetPlayer.Add<PhotonView>();
            view.ObservedComponents = new Component[] { NetPlayer.Add<mgNetPlayer>() };

            RoomBtn = Root("RoomBtn");
            RoomBtn.Add<Image>();
            RoomBtn.Add<Button>();
            foreach (var n in new[] { "Text_Room", "Text_Players", "Text_Map", "Text_Mode" }) Txt(RoomBtn, n);

            LeaderBtn = Root("LeaderBtn");
            Go("Image_Flag", LeaderBtn).Add<Image>();
            foreach (var n in new[] { "Text_Rank", "Text_Name", "Text_XP", "Text_Level" }) Txt(LeaderBtn, n);

            MsgBtn = Root("MsgBtn");
            MsgBtn.Add<Image>();
            MsgBtn.Add<Button>();
            var msg = MsgBtn.Add<MsgBtn>();
            Txt(MsgBtn, "Msg");
            msg.inputField = Field(MsgBtn, "MsgField");
            msg.optionsPanel = Panel(MsgBtn, "Options", false);
            msg.adminPanel = Panel(MsgBtn, "Admin", false);
            msg.delBtn = Btn(msg.optionsPanel, "Delete");
            msg.blockBtn = Btn(msg.optionsPanel, "Block");
            msg.kickBtn = Btn(msg.adminPanel, "Kick");
            msg.banBtn = Btn(msg.adminPanel, "Ban");

            ResultRow = Root("ResultRow");
            ResultRow.Add<Image>();
            Go("Image_Flag", ResultRow).Add<Image>();
            foreach (var n in new[] { "Text_Rank", "Text_Name", "Text_Flags", "Text_Goals", "Text_Kills", "Text_XP", "Text_XPTotal", "Text_Level" }) Txt(ResultRow, n);

            // The report panel's rows: a player to report (with block and, for moderators, analyze) and the confirmation.
            ReportRow = Btn(null, "ReportRow");
            Btn(ReportRow.gameObject, "btnBlock", "Block").gameObject.Add<BlockChatBtn>();
            Btn(ReportRow.gameObject, "btnAnalyze", "Analyze").gameObject.Add<AnalyzePlayerBtn>();
            ConfirmRow = Btn(null, "ConfirmRow");

            SkidChunk = Root("SkidChunk");
            SkidChunk.layer = LayerMask.NameToLayer("Debri");
            SkidChunk.Art();
            SkidChunk.Add<BoxCollider>();
            SkidChunk.Add<Rigidbody>();

            FlagIcon = Root("FlagIcon");
            FlagIcon.Add<Image>();

            // What Resources serves: the player prefab (owner side of PhotonNetwork.Instantiate), the SOA variables the
            // site's MARTIAN_RT sentinel fills and the registry the other clients spawn the player prefab from.
            EngineHost.RegisterResource(PlayerPrefabName, NetPlayer);
            EngineHost.RegisterResource("Net/MartianRtEndpoint", ScriptableObject.CreateInstance<SOA.StringVar>());
            EngineHost.RegisterResource("Net/MartianRtRoomName", ScriptableObject.CreateInstance<SOA.StringVar>());
            EngineHost.RegisterResource("Net/UseColyseusProvider", ScriptableObject.CreateInstance<SOA.BoolVar>());
            var registry = ScriptableObject.CreateInstance<NetworkPrefabRegistry>();
            registry.Set("_entries", new[] { new NetworkPrefabRegistry.Entry { name = PlayerPrefabName, prefab = NetPlayer } });
            EngineHost.RegisterResource("Net/NetworkPrefabRegistry", registry);
        }

        // A car: body collider and rigidbody, four wheels on WheelColliders, the gun with its launcher and projectile,
        // the nametag anchor, centre of mass, sound (blank clips) and the camera rig that follows the client's car.
        static GameObject Car(string name, float mass)
        {
            var car = Root(name);
            car.Add<Rigidbody>(r => r.mass = mass);
            car.Add<BoxCollider>(c => c.size = new Vector3(2, 1, 4));
            var best = Go("BestShotPos", car).At(0, 1, 0);
            Go("NametagPos", car).At(0, 3, 0);
            Go("Body", car).Art();
            var com = Go("CenterOfMass", car).At(0, -0.3f, 0);
            com.Add<CenterOfMass>();
            var gun = Go("Gun", car).At(0, 1.2f, 0);
            var fire = Go("FirePoint", gun).At(0, 1.2f, 2);
            gun.Add<mgGun>(g => { g.firePoint = fire.transform; g.weaponLauncher = gun.Add<WeaponLauncher>(w => w.projectilePrefab = Bullet()); });
            var wheels = new List<Offroad_Wheel>();
            foreach (var (w, x, z) in new[] { ("WheelFL", -1f, 1.5f), ("WheelFR", 1f, 1.5f), ("WheelRL", -1f, -1.5f), ("WheelRR", 1f, -1.5f) })
            {
                var wheel = Go(w, car).At(x, -0.3f, z);
                wheels.Add(new Offroad_Wheel { wheelCollider = wheel.Add<WheelCollider>(c => c.radius = 0.5f), Steering = z > 0 });
                wheel.Add<SuperWheel>();
                Go("Tire", wheel).Art(); // the graphic SuperWheel moves and spins
            }
            car.Add<mgCar>(m =>
            {
                m.bestShotPosTF = best.transform;
                m.rotSpeedToVelCoef = 0.01f;
                m.enableIfClient = m.enableIfNotClient = m.activateOnInitObjs = m.deactivateOnDeathObjs = m.deactivateInWater = new GameObject[0];
                m.enableCompsIfClient = new MonoBehaviour[0];
                m.blastObjs = new GameObject[0];
                m.jumpInitForce = 2;
            });
            car.Add<OffroadCarController>(o => { o.Wheels = wheels.ToArray(); o.MotorPower = 10; o.CenterOfMass = com.transform; });
            car.Add<Nametag>();
            car.Add<CarSound>(c =>
            {
                c.engineReg = new AudioClip[0]; c.engRegSpeed = new float[0];
                c.jumpSound = Clip("jump"); c.snd_Turbo = Clip("turbo"); c.snd_TurboOff = Clip("turboOff"); c.snd_Explode = Clip("explode");
                c.snd_Splash = Clip("splash"); c.skidSound_Street = c.skidSound_Dirt = c.skidSound_Snow = Clip("skid");
                c.crashSnd1 = c.crashSnd2 = c.crashSnd3 = c.crashSnd4 = c.crashSnd5 = c.crashSnd6 = c.crashSnd7 = c.crashSnd8 = c.crashSnd9 = Clip("crash");
            });
            car.Add<CarCam>(c => c.deathCam = new AnimationCurve());
            return car;
        }

        // The gun's ray bullet: it bursts near an enemy (explodeDistThresh) and lights its team's trail.
        static GameObject Bullet()
        {
            var b = Root("Bullet");
            var p = b.Add<mgProjectile>(m => { m.explodeDistThresh = 10; m.damage = 0.5f; });
            p.blueFX = Go("blueFX", b, false);
            p.redFX = Go("redFX", b, false);
            foreach (var fx in new[] { p.blueFX, p.redFX }) { fx.Add<TrailRenderer>(); fx.Add<Light>(); }
            return b;
        }

        // The nametag over other players' cars: a world canvas holding the following name, its backdrop and health panel.
        static GameObject InfoTag()
        {
            var tag = Root("PlayerInfoTag");
            Rect(tag);
            tag.Add<Canvas>();
            var follow = Go("Follow", tag);
            Rect(follow);
            follow.Add<Image>();
            follow.Add<UIFollowObj>();
            Txt(follow, "Name");
            var health = Panel(tag, "Health");
            var bar = Panel(health, "Bar");
            Txt(health, "Sum");
            tag.Add<PlayerStatusTag>(p => { p.healthPanelObj = health; p.healthRect = Rect(bar); });
            return tag;
        }

        public static RectTransform Rect(GameObject g) => g.GetComponent<RectTransform>() ?? g.AddComponent<RectTransform>();
    }
}
