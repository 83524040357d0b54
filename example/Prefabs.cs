/*
 * Registers a builder function under each resource path the game loads. A later Resources.Load on
 * that path, as in Scenes, then gets an object built here. Register has to run before any scene
 * loads these paths, and Game.Start calls it before Scenes.Register and the first scene. Level
 * items go through Item<T>, which adds the "Items/" prefix, creates the root and adds the item
 * component. A per-item lambda then adds colliders, bodies, children and the fields that component
 * reads. Rotated shapes sit on a child named "shape", so the item root itself stays unrotated.
 */
using System;
using Five;
using TMPro;
using UnityEngine;
using Water;
using Water.Flows.Views;
using Water.Items;
using static Host.Build;

namespace Host
{
    /// <summary>
    /// The prefab assets the game loads by path: the views, every level item, the drop and the
    /// steam of the pools, and the line and hint that DrawController makes.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// Drop puts drops on this layer, and Glass builds its waterLayerMask from the same value
        /// as 1 &lt;&lt; 4 = 16. The two must stay equal, or glasses stop detecting drops.
        /// </summary>
        public const int WaterLayer = 4;

        public static void Register()
        {
            // These pool paths are the ones Scenes.Main loads for its Spawner pools named "drop"
            // and "steam".
            Runner.RegisterPrefab("Pools/drop", Drop);
            Runner.RegisterPrefab("Pools/steam", Steam);
            Runner.RegisterPrefab("Prefabs/line", Line);
            Runner.RegisterPrefab("Prefabs/hint", Hint);
            Runner.RegisterPrefab("Views/main", Views.Main);
            Runner.RegisterPrefab("Views/dont_drop", Views.DontDrop);
            Runner.RegisterPrefab("Views/turn_on", Views.TurnOn);
            Runner.RegisterPrefab("Views/flip", Views.Flip);

            Item<Metadata>("Metadata", (go, item) => { });
            Item<Pipe>("Pipe", (go, pipe) => Pipe(go, pipe));
            Item<Glass>("Glass", (go, glass) => Glass(go, glass));
            // Board gets a body of mass 1, so it moves under physics. BoardStatic and
            // DisabledZone1 get the same renderer and collider but no body.
            Item<Board>("Board", (go, board) => { board.spriteRenderer = go.AddComponent<SpriteRenderer>(); board.boxCollider = go.AddComponent<BoxCollider2D>(); Body(go, 1f); });
            Item<BoardStatic>("BoardStatic", (go, board) => { board.spriteRenderer = go.AddComponent<SpriteRenderer>(); board.boxCollider = go.AddComponent<BoxCollider2D>(); });
            Item<DisabledZone1>("DisabledZone1", (go, zone) => { zone.spriteRenderer = go.AddComponent<SpriteRenderer>(); zone.boxCollider = go.AddComponent<BoxCollider2D>(); });
            Item<HotBoardStatic>("HotBoardStatic", (go, hot) => { hot.audioSource = go.AddComponent<AudioSource>(); hot.spriteRenderer = go.AddComponent<SpriteRenderer>(); hot.boxCollider = go.AddComponent<BoxCollider2D>(); });
            // The collider sits on a child, while the Rigidbody2D sits on the root. The body picks
            // up colliders on child objects, so the shape moves with the root.
            Item<Ball1>("Ball1", (go, ball) => { Circle(go.transform, "shape", 0f, 0f, 0.4f); Body(go, 0.5f); });
            Item<Ball2>("Ball2", (go, ball) => { go.AddComponent<CircleCollider2D>().radius = 0.3f; Body(go, 0.3f); go.AddComponent<RemoveOnTouch>(); });
            Item<BallStatic1>("BallStatic1", (go, ball) => Circle(go.transform, "shape", 0f, 0f, 0.4f));
            Item<BallStatic2>("BallStatic2", (go, ball) => Circle(go.transform, "shape", 0f, 0f, 0.6f));
            Item<BallStatic3>("BallStatic3", (go, ball) => { go.AddComponent<CircleCollider2D>().radius = 0.3f; go.AddComponent<RemoveOnTouch>(); });
            // A 0.6 square turned 45 degrees spans about 0.85 (0.6 × √2) from corner to corner,
            // both across and up.
            Item<Triangle1>("Triangle1", (go, triangle) => { Box(go.transform, "shape", 0f, 0f, 0.6f, 0.6f, 45f); Body(go, 0.5f); });
            Item<TriangleStatic1>("TriangleStatic1", (go, triangle) => Box(go.transform, "shape", 0f, 0f, 0.7f, 0.7f, 45f));
            Item<TriangleStatic2>("TriangleStatic2", (go, triangle) => Box(go.transform, "shape", 0f, 0f, 1f, 1f, 45f));
            Item<ShapeStatic1>("ShapeStatic1", (go, shape) => Box(go.transform, "shape", 0f, 0f, 1f, 1f));
            Item<ShapeStatic2>("ShapeStatic2", (go, shape) => Box(go.transform, "shape", 0f, 0f, 2f, 0.3f));
            Item<ShapeStatic3>("ShapeStatic3", (go, shape) => Box(go.transform, "shape", 0f, 0f, 0.3f, 2f));
            Item<ShapeStatic4>("ShapeStatic4", (go, shape) => Box(go.transform, "shape", 0f, 0f, 1.5f, 1.5f, 30f));
            Item<HotBallStatic1>("HotBallStatic1", (go, hot) => { hot.audioSource = go.AddComponent<AudioSource>(); go.AddComponent<CircleCollider2D>().radius = 0.5f; });
            Item<HotLoveStatic1>("HotLoveStatic1", (go, hot) => { hot.audioSource = go.AddComponent<AudioSource>(); go.AddComponent<CircleCollider2D>().radius = 0.5f; });
            Item<HotTriangleStatic1>("HotTriangleStatic1", (go, hot) => { hot.audioSource = go.AddComponent<AudioSource>(); go.AddComponent<BoxCollider2D>().size = new Vector2(0.7f, 0.7f); });
            Item<LidStatic>("LidStatic", (go, lid) => Box(go.transform, "shape", 0f, 0f, 1.4f, 0.15f));
            // The four children are created active, and the particle child is then switched off so
            // the bulb starts without it.
            Item<LightBulb>("LightBulb", (go, bulb) => { bulb.faceSad = Obj("faceSad", go.transform); bulb.faceExcited = Obj("faceExcited", go.transform); bulb.faceHappy = Obj("faceHappy", go.transform); bulb.particle = Obj("particle", go.transform); bulb.particle.SetActive(false); });
            Item<Pinwheel>("Pinwheel", (go, pinwheel) => { });
            Item<PinwheelPower1>("PinwheelPower1", (go, pinwheel) => Pinwheel(go, pinwheel));
            Item<Turbine1>("Turbine1", (go, turbine) => { turbine.data = new Turbine1.Data(-80f); turbine.arrow = Obj("arrow", go.transform).transform; Box(go.transform, "blade", 0f, 0f, 2f, 0.2f); });
            Item<Label>("Label", (go, label) => label.text = Obj("text", go.transform).AddComponent<TextMeshPro>());
        }

        /// <summary>
        /// Every load of "Items/" + name runs the factory again, so each load gets a fresh object.
        /// The item component is added before build runs, which lets the lambda fill that
        /// component's fields.
        /// </summary>
        static void Item<T>(string name, Action<GameObject, T> build) where T : Item
        {
            Runner.RegisterPrefab("Items/" + name, () =>
            {
                // The root is created unparented at the origin. The caller places it: Scenes.Item
                // sets its parent and then its position.
                var go = Obj(name);
                build(go, go.AddComponent<T>());
                return go;
            });
        }

        static Rigidbody2D Body(GameObject go, float mass)
        {
            var rb = go.AddComponent<Rigidbody2D>();
            rb.mass = mass;
            return rb;
        }

        static GameObject Steam()
        {
            var go = Obj("steam");
            go.AddComponent<ParticleTimer>().duration = 0.5f;
            return go;
        }

        static GameObject Drop()
        {
            var go = Obj("drop");
            go.tag = "Drop";
            go.layer = WaterLayer;
            go.AddComponent<WaterDrop>();
            // A drop is a circle of radius 0.12 with mass 0.05, far lighter than the mass 1 of
            // glasses and lines, so it barely pushes them.
            go.AddComponent<CircleCollider2D>().radius = 0.12f;
            Body(go, 0.05f);
            return go;
        }

        static GameObject Line()
        {
            var go = Obj("Line");
            var line = go.AddComponent<Line>();
            // The line gets its own body, so a drawn line is a physics object. Its renderer is
            // assigned to a field for the Line component.
            line.rb = Body(go, 1f);
            line.lineRenderer = go.AddComponent<LineRenderer>();
            return go;
        }

        static GameObject Hint()
        {
            var go = Obj("Hint");
            var hint = go.AddComponent<Hint>();
            hint.lineRenderer = go.AddComponent<LineRenderer>();
            hint.boxCollider = go.AddComponent<BoxCollider2D>();
            // The collider is a trigger, so it reports overlaps but does not push anything.
            hint.boxCollider.isTrigger = true;
            return go;
        }

        static void Pipe(GameObject go, Pipe pipe)
        {
            // The AudioSource is added to the pipe object without being stored in any Pipe field.
            go.AddComponent<AudioSource>();
            pipe.pipeHorizontal = Obj("pipeHorizontal", go.transform);
            pipe.pipeVertical = Obj("pipeVertical", go.transform);
        }

        /// <summary>
        /// A glass: thin walls and a bottom on one body, trigger circles inside that water fills,
        /// a face and the stopper that reports it falling out.
        /// </summary>
        static void Glass(GameObject go, Glass glass)
        {
            // Walls at x ±0.65 with width 0.15 leave an inner gap from −0.575 to 0.575. They span
            // y −0.9 to 0.9, and the bottom covers y −0.925 to −0.775. The fill circles have
            // radius 0.15: one spans −0.7 to −0.4 and the other −0.35 to −0.05, so both lie inside
            // the walls and above the bottom.
            glass.rb = Body(go, 1f);
            go.AddComponent<Rigidbody2DStopper>();
            go.AddComponent<SleepStart>();
            Box(go.transform, "bottom", 0f, -0.85f, 1.4f, 0.15f);
            Box(go.transform, "wallLeft", -0.65f, 0f, 0.15f, 1.8f);
            Box(go.transform, "wallRight", 0.65f, 0f, 0.15f, 1.8f);
            glass.triggers = new[] { Circle(go.transform, "fill1", 0f, -0.55f, 0.15f, true), Circle(go.transform, "fill2", 0f, -0.2f, 0.15f, true) };
            // The mask has only bit 4 set (value 16), matching the layer that Drop gives each
            // drop.
            glass.waterLayerMask = 1 << WaterLayer;
            glass.particle = Obj("particle", go.transform);
            glass.face = Obj("face", go.transform).AddComponent<SpriteRenderer>();
            glass.faceSad = Sprite("faceSad");
            glass.faceExcited = Sprite("faceExcited");
            glass.faceHappy = Sprite("faceHappy");
            glass.soundSmile = Clip("smile");
        }

        /// <summary>
        /// Two crossed blades on a body pinned at its centre, so off-centre hits turn it.
        /// </summary>
        static void Pinwheel(GameObject go, PinwheelPower1 pinwheel)
        {
            pinwheel.rb = Body(go, 1f);
            // Freezing position pins the centre while leaving rotation free. Each blade is 2 long,
            // so its ends reach 1 unit from the pin.
            pinwheel.rb.constraints = RigidbodyConstraints2D.FreezePosition;
            Box(go.transform, "blade1", 0f, 0f, 2f, 0.15f);
            Box(go.transform, "blade2", 0f, 0f, 0.15f, 2f);
        }
    }
}
