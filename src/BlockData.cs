/*
 * Holds the properties of one block as public fields, grouped by concern: display and texturing,
 * meshes, collision boxes, food, melee, projectile, fuel, heat, explosion, icon and hand
 * placement, light, tools, drops and recipes. There are no methods or constructors, so each field
 * keeps its C# default (zero, false or null) until outside code assigns it. No code here ties
 * related fields together, and the mesh and collision-box arrays stay null until filled.
 */
using Game;
using GameEntitySystem;
using Engine;
using TemplatesDatabase;

namespace Mod
{
    public class BlockData
    {
        //Data
        public int Index;
        public int DisplayOrder;
        public string DisplayName;
        public string Description;
        public string Category;
        public string ModelName;
        public string Texture;
        public string TextureSlot;
        public string SoundMaterialName;
        public int EmissiveType;
        public Color Color;
        public Vector2 ScaleUV;
        public float Scale;
        /// <summary>
        /// Flat array of boxes, separate from the jagged per-size array further down. The two are
        /// independent fields, so code that fills one does not fill the other.
        /// </summary>
        public BoundingBox[] collisionBoxes;
        public Vector3 BoxSize;
        public int ToolLevel;
        public int RequiredToolLevel;
        public int PlayerLevelRequired;
        public string Behaviors;
        public bool IsEditable;
        public bool IsFluidBlocker;
        public bool IsInteractive;
        public bool IsTransparent;
        public bool IsDiggingTransparent;
        public int Type;
        public string SeedType;
        public bool IsPlaceable;
        public bool IsPlacementTransparent;

        // BLock Mesh
        public BlockMesh[] m_blockMeshes;

        // Standalone BLock Mesh
        public BlockMesh[] m_standaloneBlockMeshes;

        // Collision Boxes
        public BoundingBox[][] m_collisionBoxesBySize;

        // Food Props
        public bool m_isRotten;
        public int ShadowStrength;
        /// <summary>
        /// Typed double while RotPeriod below is an int, so arithmetic that mixes the two promotes
        /// RotPeriod to double.
        /// </summary>
        public double RipePeriod;
        public int RotPeriod;
        public string RottenValue;
        public float NutritionalValue;
        public float SicknessProbability;
        /// <summary>
        /// An enum field, so if it is never assigned it holds the enum's zero value.
        /// </summary>
        public FoodType foodType;

        // Melle Props
        public float MeleePower;
        public float MeleeHitProbability;

        //Projectile Props
        public bool IsAimable;
        public bool IsStickable;
        public float ProjectileStickProbability;
        public float ProjectilePower;
        public float ProjectileSpeed;
        public bool AlignToVelocity;
        public float ProjectileDamping;
        public float ProjectileTipOffset;
        public bool DisintegratesOnHit;
        /// <summary>
        /// Zero unless assigned.
        /// </summary>
        public int MaxStacking;
        public float ProjectileResilience;

        // Fuel/Fire Props
        public float FuelFireDuration;
        public float FuelHeatLevel;
        public float FireDuration;

        // Collidable / Collision Behavior props
        public bool IsCollidable;
        public bool HasCollisionBehavior;

        // Heat
        public float Heat;

        // Explosive
        public float ExplosionPressure;
        public bool ExplosionIncendiary;
        public float ExplosionResilience;

        // Definations
        public Vector3 IconBlockOffset;
        public Vector3 IconViewOffset;
        public float IconViewScale;
        public Vector3 FirstPersonRotation;
        public Vector3 FirstPersonOffset;
        public float FirstPersonScale;
        public Vector3 InHandRotation;
        public Vector3 InHandOffset;
        public float InHandScale;
        public float DestructionDebrisScale;

        // Emit Light
        public int EmittedLightAmount;

        public bool Avoid;

        //Tools
        public float ShovelPower;
        public float QuarryPower;
        public float HackPower;
        /// <summary>
        /// An enum field, so if it is never assigned it holds the zero value of BlockDigMethod.
        /// </summary>
        public BlockDigMethod DigMethod;

        // Dig Resilience
        public float DigResilience;

        // Drop Props
        public string DropContent;
        /// <summary>
        /// Stored as a float, so a fractional count such as 1.5 is kept as is. Nothing in this
        /// class rounds it to whole items.
        /// </summary>
        public float DropCount;
        public float ExperienceCount;

        public int Durability;
        public float Density;
        public float FrictionFactor;

         //Recipes
        public string CraftingId;
        public int CreativeData;

        //Position and scale of meshes
        public Vector3 Transform;
        public Vector3 tcTransform;
    }
}
