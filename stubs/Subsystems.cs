// Stand-in for the game host (not the game): written from the mod's callers only.
// Audio, sky, sound materials, the models renderer, the camera, widgets and settings.
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using Engine.Graphics;
using Engine.Media;
using GameEntitySystem;
using TemplatesDatabase;

namespace Game
{
    /// <summary>
    /// SubsystemAudio.PlaySound plays nothing here, unlike the game's audio subsystem. It only
    /// appends the name to Sounds and ignores volume, pitch, position, distance and delay.
    /// </summary>
    public class SubsystemAudio : Subsystem
    {
        public List<string> Sounds = new List<string>();

        public void PlaySound(string name, float volume, float pitch, Vector3 position, float minDistance, bool autoDelay) => Sounds.Add(name);

        /// <summary>
        /// PlayRandomSound also only records the name it was given. The game would instead play a
        /// sound chosen at random for that name.
        /// </summary>
        public void PlayRandomSound(string name, float volume, float pitch, Vector3 position, float minDistance, bool autoDelay) => Sounds.Add(name);
    }

    public class SubsystemSky : Subsystem
    {
        public float ViewUnderWaterDepth { get; set; }
    }

    public class SubsystemSoundMaterials : Subsystem
    {
        // The sound material of the block the creature stands on, or null when airborne or the block has none.
        public string GetFootstepSoundMaterialName(ComponentCreature componentCreature)
        {
            int? value = componentCreature.ComponentBody.StandingOnValue;
            if (!value.HasValue) return null;
            string name = BlocksManager.Blocks[Terrain.ExtractContents(value.Value)].DefaultSoundMaterialName;
            return string.IsNullOrEmpty(name) ? null : name;
        }
    }

    public class SubsystemModelsRenderer : Subsystem, IDrawable
    {
        List<ComponentModel> m_models = new List<ComponentModel>();

        public PrimitivesRenderer3D PrimitivesRenderer { get; } = new PrimitivesRenderer3D();
        public int[] DrawOrders => new int[] { 10 };

        public override void OnEntityAdded(Entity entity)
        {
            foreach (Component c in entity.Components) if (c is ComponentModel m) m_models.Add(m);
        }

        public override void OnEntityRemoved(Entity entity)
        {
            m_models.RemoveAll(m => m.Entity == entity);
        }

        public void Draw(Camera camera, int drawOrder)
        {
            foreach (ComponentModel model in m_models.ToArray())
            {
                model.Animate();
                model.CalculateAbsoluteBonesTransforms(camera);
                model.DrawExtras(camera);
            }
        }
    }

    // A view from a position along a direction (world up is +Y; forward is -Z in view space).
    public class Camera
    {
        public Vector3 ViewDirection { get; }
        public Vector3 ViewUp { get; }
        public Matrix ViewMatrix { get; }
        public Matrix InvertedViewMatrix { get; }
        public GameWidget GameWidget { get; }
        public Entity FirstPersonTarget { get; set; }

        public Camera(Vector3 position, Vector3 direction, GameWidget gameWidget = null)
        {
            Vector3 f = Vector3.Normalize(direction);
            Vector3 r = Vector3.Cross(f, Vector3.UnitY);
            r = Vector3.Normalize(r.LengthSquared() > 1e-6f ? r : Vector3.Cross(f, Vector3.UnitZ));
            Vector3 u = Vector3.Cross(r, f);
            Vector3 p = position;
            ViewDirection = f;
            ViewUp = u;
            InvertedViewMatrix = new Matrix(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, -f.X, -f.Y, -f.Z, 0, p.X, p.Y, p.Z, 1);
            ViewMatrix = new Matrix(r.X, u.X, -f.X, 0, r.Y, u.Y, -f.Y, 0, r.Z, u.Z, -f.Z, 0,
                -Vector3.Dot(r, p), -Vector3.Dot(u, p), Vector3.Dot(f, p), 1);
            GameWidget = gameWidget ?? new GameWidget();
            GameWidget.ActiveCamera = this;
        }
    }

    public enum LayoutDirection { Horizontal, Vertical }

    public class Widget
    {
        public string Name { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsHitTestVisible { get; set; } = true;
    }

    public class ContainerWidget : Widget
    {
        public WidgetsList Children { get; } = new WidgetsList();
    }

    public class WidgetsList : IEnumerable<Widget>
    {
        List<Widget> m_widgets = new List<Widget>();

        public int Count => m_widgets.Count;
        public Widget this[int index] => m_widgets[index];
        public void Add(Widget widget) => m_widgets.Add(widget);
        public void Remove(Widget widget) => m_widgets.Remove(widget);

        // Searches these widgets and, depth first, their children.
        public T Find<T>(string name, bool throwOnError = true) where T : Widget
        {
            foreach (Widget w in m_widgets)
            {
                if (w is T t && w.Name == name) return t;
                T found = (w as ContainerWidget)?.Children.Find<T>(name, false);
                if (found != null) return found;
            }
            if (throwOnError) throw new InvalidOperationException("Widget " + name + " not found.");
            return null;
        }

        public IEnumerator<Widget> GetEnumerator() => m_widgets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class LabelWidget : Widget
    {
        public BitmapFont Font { get; set; }
        public string Text { get; set; }
        public Color Color { get; set; } = Color.White;
    }

    public class StackPanelWidget : ContainerWidget
    {
        public LayoutDirection Direction { get; set; }
    }

    public class CanvasWidget : ContainerWidget
    {
        public Dictionary<Widget, Vector2> WidgetPositions = new Dictionary<Widget, Vector2>();

        public void SetWidgetPosition(Widget widget, Vector2 position) => WidgetPositions[widget] = position;
    }

    // The player's screen: holds the "ControlsContainer" canvas; its camera may have a first-person target.
    public class GameWidget : CanvasWidget
    {
        public Camera ActiveCamera { get; set; }

        public GameWidget()
        {
            Children.Add(new CanvasWidget { Name = "ControlsContainer" });
        }

        public bool IsEntityFirstPersonTarget(Entity entity) => entity != null && ActiveCamera?.FirstPersonTarget == entity;
    }

    public static class SettingsManager
    {
        public static bool FlipVerticalAxis { get; set; }
    }
}
