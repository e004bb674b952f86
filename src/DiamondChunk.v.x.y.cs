/*
 * Lets one diamond chunk item id carry several kinds of item, chosen by a kind code that
 * StarCreature.GetBlockType reads from the value. Kind 1 uses a BlockData record from
 * StarCreature, kind 2 a ball type, kind 3 (drawing only) the block's standalone mesh, and other
 * codes mostly defer to the base block. Initialize loads the ball types from the game database
 * into m_ballTypes in Index order and builds one mesh per type from the PokeBall model; any method
 * that looks up a ball type depends on it having run. SetBallType packs a ball index into data
 * bits 4 to 15 and GetBallType reads it back, and the name, damage, drawing, creative and crafting
 * overrides all branch on the kind code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Engine;
using Engine.Graphics;
using Game;
using TemplatesDatabase;
namespace Mod
{
    public class DiamondChunkBlock : Game.DiamondChunkBlock
    {
        /// <summary>
        /// Hides the base constant so every lookup in this class, such as
        /// StarCreature.SBdictionary[Index], uses 111.
        /// </summary>
        public new const int Index = 111;
		public ReadOnlyList<BallType> BallTypes
		{
			// Each call wraps m_ballTypes in a new read-only view, so callers can read the loaded
			// types but not change the list.
			get { return new ReadOnlyList<BallType>(this.m_ballTypes); }
		}
        public override void Initialize()
        {
			//读取载具数据
			Dictionary<int, DiamondChunkBlock.BallType> dictionary = new Dictionary<int, DiamondChunkBlock.BallType>();
			DatabaseObjectType parameterSetType = DatabaseManager.GameDatabase.ParameterSetType;
			Guid spawnerParameterSetGuid = new Guid("fba0000f-0000-0000-0001-000000000000");
			// Only parameter sets under the database root whose effective inheritance root has
			// this Guid are read as ball types.
			foreach (DatabaseObject databaseObject in from o in DatabaseManager.GameDatabase.Database.Root.GetExplicitNestingChildren(parameterSetType, false)
													 where o.EffectiveInheritanceRoot.Guid == spawnerParameterSetGuid
													 select o)
			{
				int nestedValue = databaseObject.GetNestedValue<int>("Index");
				// Entries with a negative Index are skipped and never loaded.
				if (nestedValue >= 0)
				{
					// A repeated Index stops loading with an exception instead of letting the
					// later entry replace the earlier one.
					if (dictionary.ContainsKey(nestedValue))
					{
						throw new InvalidOperationException(string.Format("Duplicate creature PokeBall data Index ({0}).", nestedValue));
					}
					dictionary.Add(nestedValue, new DiamondChunkBlock.BallType
					{
						Index = nestedValue,
						Show = databaseObject.GetNestedValue<bool>("Show"),
						IsVehicle = databaseObject.GetNestedValue<bool>("IsVehicle"),
						DisplayName = databaseObject.GetNestedValue<string>("DisplayName"),
						TemplateName = databaseObject.NestingParent.Name,
						Color = databaseObject.GetNestedValue<Color>("Color"),
						ScaleUV = databaseObject.GetNestedValue<Vector2>("ScaleUV"),
						Scale = databaseObject.GetNestedValue<float>("Scale"),
						TextureSlot = databaseObject.GetNestedValue<string>("TextureSlot"),
					});
				}
			}
			// Indices must run without gaps from 0 to Count-1 so that a ball's list position
			// equals its Index; loaded indices 0, 1 and 3 give Count 3, the lookup of 2 fails and
			// loading throws.
			for (int i = 0; i < dictionary.Count; i++)
			{
				DiamondChunkBlock.BallType item;
				if (!dictionary.TryGetValue(i, out item))
				{
					throw new InvalidOperationException(string.Format("Missing creature PokeBall data Index value {0}.", i));
				}
				this.m_ballTypes.Add(item);
			}
			//修改载具模型和显示
			var tModel = ContentManager.Get<Model>("Models/PokeBall");
			// Each type's BlockMesh is built by appending one piece per model mesh, so the model's
			// mesh order decides which TextureSlot entry each piece uses.
			foreach (DiamondChunkBlock.BallType ty in this.m_ballTypes)
			{
				//初始化
				ty.BlockMesh = new BlockMesh();
				BlockMesh[] tMesh = new BlockMesh[tModel.Meshes.Count];
				string[] ni1 = ty.TextureSlot.Split(new char[] { ',' });
				// TextureSlot holds one comma-separated atlas cell per model mesh; copying into an
				// array at least as long as the mesh count makes missing trailing entries read as
				// null instead of going out of range, so "5,37" on a three-mesh model gives 5, 37,
				// null.
				string[] ni2 = new string[(tModel.Meshes.Count > ni1.Length) ? tModel.Meshes.Count : ni1.Length];
				ni1.CopyTo(ni2, 0);
				for (int j = 0; j < tModel.Meshes.Count; j++)
				{
					//设置默认值
					if ((ni2[j] == "") || (ni2[j] == null)) { ni2[j] = "0"; }
					Matrix transform = Matrix.Identity;
					Matrix boneAbsoluteTransform = BlockMesh.GetBoneAbsoluteTransform(tModel.Meshes[j].ParentBone);
					tMesh[j] = new BlockMesh();
					//载入模型
					if (j == 0)
					{
						// Mesh 0 is tinted with the type's Color; the other meshes stay white.
						tMesh[j].AppendModelMeshPart(tModel.Meshes[j].MeshParts[0], boneAbsoluteTransform, false, false, false, false, ty.Color);
					}
					else
					{
						// A cell of "256" leaves that piece's geometry out, while its empty
						// BlockMesh is still appended.
						if (ni2[j] != "256")
						{
							tMesh[j].AppendModelMeshPart(tModel.Meshes[j].MeshParts[0], boneAbsoluteTransform, false, false, false, false, Color.White);
						}
					}
					//设置贴图
					if (!string.IsNullOrEmpty(ty.TextureSlot))
					{
						// Texture coordinates are scaled by ScaleUV and moved to a cell of a
						// 16-by-16 atlas, column slot % 16 and row slot / 16, each divided by 16;
						// slot 37 gives the offset (0.3125, 0.125). int.Parse throws on an entry
						// that is not a number.
						transform *= Matrix.CreateScale(1f * ty.ScaleUV.X, 1f * ty.ScaleUV.Y, 1f);
						transform *= Matrix.CreateTranslation((float)(int.Parse(ni2[j]) % 16) / 16f, (float)(int.Parse(ni2[j]) / 16) / 16f, 0f);
						tMesh[j].TransformTextureCoordinates(transform, -1);
					}
					ty.BlockMesh.AppendBlockMesh(tMesh[j]);
				}
			}
			//设置物品类型
			StarCreature.BlockInit(Index, "ItemData");
            base.Initialize();
        }
		//修改物品显示
		public override string GetDisplayName(SubsystemTerrain subsystemTerrain, int value)
		{
			// Kind 0 keeps the base name, 1 uses the record's DisplayName, 2 the ball type's, and
			// any other kind gets a fixed fallback string.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetDisplayName(subsystemTerrain, value);
			}
			else if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).DisplayName;
			}
			else if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 2)
			{
				//显示精灵球名称
				int num1 = Terrain.ExtractData(value);
				// The ball index comes from data bits 4 to 15; an index past the end falls back to
				// the first type.
				DiamondChunkBlock.BallType ballType = this.GetBallType(num1);			
				return ballType.DisplayName;
			}
			return "未知物品";
		}
		//修改物品描述
		public override string GetDescription(int value)
		{
			// Ball items reuse the ball type's DisplayName as their description; kinds other than
			// 1 and 2 use the base description.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).Description;
			}
			else if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 2)
			{
				//显示精灵球描述
				int num1 = Terrain.ExtractData(value);
				DiamondChunkBlock.BallType ballType = this.GetBallType(num1);
				return ballType.DisplayName;
			}
			return base.GetDescription(value);
		}

		public override string GetCategory(int value)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return "物品";
			}
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 2)
			{
				return "刷怪蛋";
			}
			return base.GetCategory(value);
		}
		//修改物品损坏值
		public override int GetDamage(int value)
		{
			// Kind 1 keeps damage in 4 bits at 10 to 13 (0 to 15); every other kind keeps a single
			// damage bit at bit 16, clear of the ball index in bits 4 to 15.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return Terrain.ExtractData(value) >> 10 & 15;
			}
			return Terrain.ExtractData(value) >> 16 & 1;
		}

		public override int SetDamage(int value, int damage)
		{
			int num1 = Terrain.ExtractData(value);
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				// -15361 is ~0x3C00, which clears bits 10 to 13 before the damage, masked to 4
				// bits, is written there; a damage of 18 is stored as 2.
				num1 &= -15361;
				num1 |= (damage & 15) << 10;
				return Terrain.ReplaceData(value, num1);
			}
			// -65537 is ~0x10000, which clears bit 16 alone, so only damage & 1 is kept: a damage
			// of 3 is stored as 1.
			num1 &= -65537;
			num1 |= (damage & 1) << 16;
			return Terrain.ReplaceData(value, num1);
		}
		
		public override int GetDamageDestructionValue(int value)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return 0;
			}
			return 246;
		}
		//修改创造物品显示
		public override IEnumerable<int> GetCreativeValues()
		{
			// The plain block comes first, then each StarCreature record for this Index with
			// CreativeData above -1, then each ball type marked Show, in list order.
			yield return Terrain.MakeBlockValue(Index);
			foreach (BlockData data in StarCreature.SBdictionary[Index])
			{
				if (data.CreativeData > -1)
				{
					yield return Terrain.MakeBlockValue(Index, 0, StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), data.Index, 2));
				}
			}
			foreach (DiamondChunkBlock.BallType item in m_ballTypes)
			{
				if (item.Show)
				{
					yield return Terrain.MakeBlockValue(Index, 0, DiamondChunkBlock.SetBallType(StarCreature.SetBlockType(0, (int)StarCreature.PartBit.Space, 2), item.Index));
				}
			}
			yield break;
		}
        /// <summary>
        /// Emits no terrain geometry, so a placed value of this block adds nothing to the terrain
        /// mesh.
        /// </summary>
        public override void GenerateTerrainVertices(BlockGeometryGenerator generator, TerrainGeometry geometry, int value, int x, int y, int z)
        {
        }
        public override void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
        {

            // A kind 1 record with no ModelName draws as a cube when placeable with a nonzero
            // Type, otherwise as a flat sprite with its Texture or, when Texture is empty, none; a
            // record with a model draws its first standalone mesh. Size is scaled by the record's
            // Scale and the colour multiplied by its Color.
            if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
            {
                BlockData data = StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space);
                if (data.ModelName == "")
                {
                    if (data.IsPlaceable && data.Type != 0)
                    {
                        BlocksManager.DrawCubeBlock(primitivesRenderer, value, new Vector3(size), ref matrix, color, color, environmentData);
                        return;
                    }
                    if (data.Texture != "")
                    {
                        // An EmissiveType of 1 draws the sprite as emissive.
                        BlocksManager.DrawFlatBlock(primitivesRenderer, value, data.Scale * size, ref matrix, ContentManager.Get<Texture2D>(data.Texture), color * data.Color, data.EmissiveType == 1, environmentData);
                        return;
                    }
                    BlocksManager.DrawFlatBlock(primitivesRenderer, value, data.Scale * size, ref matrix, null, color * data.Color, data.EmissiveType == 1, environmentData);
                    return;
                }
                else
                {
                    if (data.Texture != "")
                    {						
                        BlocksManager.DrawMeshBlock(primitivesRenderer, data.m_standaloneBlockMeshes[0], ContentManager.Get<Texture2D>(data.Texture), color * data.Color, data.Scale * size, ref matrix, environmentData);
                        return;
                    }
                    BlocksManager.DrawMeshBlock(primitivesRenderer, data.m_standaloneBlockMeshes[0], color, data.Scale * size, ref matrix, environmentData);
                    return;
                }
            }
			else if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 2)
			{
				//修改精灵球显示
				int num1 = Terrain.ExtractData(value);
				DiamondChunkBlock.BallType ballType = this.GetBallType(num1);
				// The caller's colour is used here because the type's own Color is already baked
				// into mesh 0 by Initialize.
				BlocksManager.DrawMeshBlock(primitivesRenderer, ballType.BlockMesh, color, ballType.Scale * size, ref matrix, environmentData);
			}
			else if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 3)
			{
				// Kind 3 draws this block's standalone mesh tinted light cyan at 2.5 times the
				// requested size.
				BlocksManager.DrawMeshBlock(primitivesRenderer, this.m_standaloneBlockMesh, Color.LightCyan, 2.5f * size, ref matrix, environmentData);
			}
            else
            {
                base.DrawBlock(primitivesRenderer, value, color, size, ref matrix, environmentData);
            }
        }
		//设置球型
		public static int SetBallType(int data, int ballTypeIndex)
		{
			// -65521 is ~0xFFF0, which clears bits 4 to 15; the index is cut to 12 bits (0 to
			// 4095) and written there, leaving other bits alone. Index 5 on data 0 gives 80, and
			// GetBallType reads (80 >> 4) & 4095 = 5.
			data &= -65521;
			data |= ((ballTypeIndex & 4095) << 4);
			return data;
		}
		//获取球型
		public BallType GetBallType(int data)
		{
			int num = data >> 4 & 4095;
			// An out-of-range index yields the first type instead of throwing, which needs at
			// least one type loaded.
			return (num < this.m_ballTypes.Count) ? this.m_ballTypes[num] : this.m_ballTypes[0];
		}
		
        public override float GetProjectilePower(int value)
        {
            // Only kind 1 has its own projectile power; every other kind, balls included, uses
            // DefaultProjectilePower.
            if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
            {
                return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).ProjectilePower;
            }
            return DefaultProjectilePower;
        }
		
		public BallType GetBallTypeByCreatureTemplateName(string templateName)
		{
			// Returns the first type whose TemplateName equals the argument exactly, or null when
			// none does.
			return (from e in this.m_ballTypes
					where e.TemplateName == templateName
					select e).FirstOrDefault<BallType>();
		}
		//修改工艺配方
		public override IEnumerable<CraftingRecipe> GetProceduralCraftingRecipes()
		{
			// Each record with crafting id "YinQingZhiXin" gets a heat-level-1 recipe that takes
			// the "YinQingZhiQiang" record on the diamondspear block and also returns one block
			// 195.
			foreach (BlockData data in StarCreature.SBdictionary[Index])
			{
				if (data.CraftingId == "YinQingZhiXin") {
					CraftingRecipe cr = new CraftingRecipe
					{
						ResultCount = 1,
						ResultValue = Terrain.MakeBlockValue(Index, 0, StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), data.Index, 2)),
						RemainsCount = 1,
						RemainsValue = Terrain.MakeBlockValue(195),
						RequiredHeatLevel = 1f,
						Description = "将引擎之枪拆卸，取出引擎之心。"
					};
					int dummy;
					int SBd = StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), StarCreature.GetBlockDataByCraftingID("YinQingZhiQiang", out dummy).Index, 2);
					// An ingredient is the block name, a colon and the packed data, written with
					// invariant culture so the digits are the same in every locale.
					cr.Ingredients[0] = "diamondspear:" + SBd.ToString(CultureInfo.InvariantCulture);
					yield return cr;
				}
			}
			// Ball types are read through the block registered at Index in BlocksManager.Blocks;
			// the cast needs that block to be this class.
			foreach (DiamondChunkBlock.BallType item in ((DiamondChunkBlock)BlocksManager.Blocks[Index]).BallTypes)
			{
				if (item.IsVehicle)
				{
					CraftingRecipe cr = new CraftingRecipe()
					{
						ResultCount = 1,
						ResultValue = Terrain.MakeBlockValue(Index, 0, DiamondChunkBlock.SetBallType(StarCreature.SetBlockType(0, (int)StarCreature.PartBit.Space, 2), item.Index)),
						RequiredHeatLevel = 0f,
						Description = "将火种跟变形齿轮组合可获得对应的载具形态。"
					};
					// Each vehicle ball needs the ball whose TemplateName is its own with
					// "_Vehicle" removed, plus the "TransformGear" record; a vehicle named
					// "Car_Vehicle" needs the "Car" ball. With no such ball the lookup returns
					// null and reading its Index throws.
					int SBd1 = DiamondChunkBlock.SetBallType(StarCreature.SetBlockType(0, (int)StarCreature.PartBit.Space, 2), GetBallTypeByCreatureTemplateName(item.TemplateName.Replace("_Vehicle", "")).Index);
					int dummy;
					int SBd2 = StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), StarCreature.GetBlockDataByCraftingID("TransformGear", out dummy).Index, 2);
					cr.Ingredients[0] = "diamond:" + SBd1.ToString(CultureInfo.InvariantCulture);
					cr.Ingredients[1] = "diamond:" + SBd2.ToString(CultureInfo.InvariantCulture);
					yield return cr;
				}
			}
			yield break;
		}
		
        public override int GetFaceTextureSlot(int face, int value)
        {
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				// Only the first comma-separated entry of a kind 1 record's TextureSlot is used;
				// if it is not an integer, the base slot is returned.
				string[] ls = StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).TextureSlot.Split(new char[]
					{
						','
					});
				int i;

				if (int.TryParse(ls[0], out i))
				{
					return i;
				}
			}
            return base.GetFaceTextureSlot(face, value);
        }
		
        public override BlockDebrisParticleSystem CreateDebrisParticleSystem(SubsystemTerrain subsystemTerrain, Vector3 position, int value, float strength)
        {

			float _scale = DestructionDebrisScale;
			Color _color = Color.White;
			// Ball items return no debris system.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 2)
			{
				return null;
			}
			else if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				// Kind 1 takes debris scale and colour from its record; other kinds keep the
				// block's DestructionDebrisScale and white.
				_scale = StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).DestructionDebrisScale;
				_color = StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).Color;
			}
			// The face-4 slot goes through GetFaceTextureSlot, so kind 1 debris uses the record's
			// first TextureSlot entry.
			return new BlockDebrisParticleSystem(subsystemTerrain, position, strength, _scale, _color, GetFaceTextureSlot(4, value));

		}
		
		public override Vector3 GetIconBlockOffset(int value, DrawBlockEnvironmentData environmentData)
		{
			// Icon offsets and scale come from the record for kind 1 only; every other kind uses
			// the base values.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).IconBlockOffset;
			}
			return base.GetIconBlockOffset(value, environmentData);
		}
		public override Vector3 GetIconViewOffset(int value, DrawBlockEnvironmentData environmentData)
		{
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).IconViewOffset;
			}
			return base.GetIconViewOffset(value, environmentData);
		}
		
		public override float GetIconViewScale(int value, DrawBlockEnvironmentData environmentData)
		{
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).IconViewScale;
			}
			return base.GetIconViewScale(value, environmentData);
		}
		
        /// <summary>
        /// Initialize appends types in Index order, so a ball's position here equals its Index.
        /// </summary>
        private readonly List<BallType> m_ballTypes = new List<BallType>();

        /// <summary>
        /// 精灵球数据
        /// </summary>
        public class BallType
        {
			/// <summary>
			/// Matches the database Index and the type's position in m_ballTypes.
			/// </summary>
			public int Index;
			
			/// <summary>
			/// Types with Show set appear in the creative list.
			/// </summary>
			public bool Show;

			public string DisplayName;

			/// <summary>
			/// Name of the database object that nests this ball's parameter set, used for lookups
			/// by template name.
			/// </summary>
			public string TemplateName;
			
			/// <summary>
			/// Comma-separated atlas cells, one per model mesh, where "256" leaves a mesh out.
			/// </summary>
			public string TextureSlot;
			
			/// <summary>
			/// Tint applied to mesh 0 only.
			/// </summary>
			public Color Color;

			/// <summary>
			/// Factor applied to texture coordinates before the cell offset.
			/// </summary>
			public Vector2 ScaleUV;

			/// <summary>
			/// Vehicle types get a recipe built from their base ball and the transform gear record.
			/// </summary>
			public bool IsVehicle;

			/// <summary>
			/// Multiplies the size at which the ball mesh is drawn.
			/// </summary>
			public float Scale;			

			/// <summary>
			/// Built by Initialize from the PokeBall model.
			/// </summary>
			public BlockMesh BlockMesh;
		}
    }
}
