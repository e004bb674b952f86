/*
 * Lets the diamond machete item id also carry weapons described by StarCreature BlockData records.
 * Each override asks StarCreature.GetBlockType for the kind code in the value: kind 0 keeps the
 * base machete behaviour, and most overrides read name, category, combat power, icon placement,
 * debris and drawing from the record for any other kind. Damage for record items lives in data
 * bits 10 to 17, above the low ten bits that SetDamage keeps. Initialize calls
 * StarCreature.BlockInit with Index and "WeaponData" before the base initialization, and the
 * recipe override builds record items from other records looked up by crafting id.
 */
using System.Collections.Generic;
using System.Globalization;
using Engine;
using Engine.Graphics;
using Game;

namespace Mod {
    public class DiamondMacheteBlock : Game.DiamondMacheteBlock
    {
        /// <summary>
        /// Hides the base constant so every StarCreature lookup in this class uses 125.
        /// </summary>
        public new const int Index = 125;

        public override void Initialize()
        {
            StarCreature.BlockInit(Index, "WeaponData");
            base.Initialize();
        }
		//修改创造物品显示
		public override IEnumerable<int> GetCreativeValues()
		{
			// The plain machete comes first, then each record for this Index with CreativeData
			// above -1, packed by SetBlockData from starting data 1 rather than from
			// SetBlockType(0, 1, 2) as in the recipes.
			yield return Terrain.MakeBlockValue(Index);
			foreach (BlockData data in StarCreature.SBdictionary[Index])
			{
				if (data.CreativeData > -1)
				{
					yield return Terrain.MakeBlockValue(Index, 0, StarCreature.SetBlockData(1, data.Index, 2));
				}
			}
			yield break;
		}

		public override string GetDisplayName(SubsystemTerrain subsystemTerrain, int value)
		{

			// Any nonzero kind, not only 1, takes its name from the record.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetDisplayName(subsystemTerrain, value);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).DisplayName;

		}

		public override string GetDescription(int value)
		{
			// Only kind 1 reads the record's description; other kinds use the base text.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 1)
			{
				return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).Description;
			}
			return base.GetDescription(value);
		}

		public override void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
		{

			// Kind 0 draws the standalone mesh at twice the requested size instead of calling the
			// base DrawBlock.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				BlocksManager.DrawMeshBlock(primitivesRenderer, this.m_standaloneBlockMesh, color, 2f * size, ref matrix, environmentData);
				return;
			}
			BlockData data = StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space);
			// Records without a model draw as a cube when placeable with a nonzero Type, otherwise
			// as a flat sprite; records with a model draw their first standalone mesh, textured
			// when Texture is set, in both cases scaled by the record's Scale.
			if (data.ModelName == "")
			{
				if (data.IsPlaceable && data.Type != 0)
				{
					BlocksManager.DrawCubeBlock(primitivesRenderer, value, new Vector3(size), ref matrix, color, color, environmentData);
					return;
				}
				if (data.Texture != "")
				{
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
		
		public override int GetDamage(int value)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetDamage(value);
			}
			// Record damage takes 8 bits from bit 10, giving 0 to 255.
			return Terrain.ExtractData(value) >> 10 & 255;
		}

		public override int SetDamage(int value, int damage)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.SetDamage(value, damage);
			}
			int data = Terrain.ExtractData(value);
			// Only the low ten data bits are kept, which also drops anything above bit 17, and the
			// damage is clamped to 0 to 255 before being written at bit 10; a damage of 300 is
			// stored and read back as 255.
			data &= 1023;
			data |= MathUtils.Clamp(damage, 0, 255) << 10;
			return Terrain.ReplaceData(value, data);
		}

		public override string GetCategory(int value)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetCategory(value);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).Category;
		}

		public override float GetMeleePower(int value)
		{

			// Melee power, hit probability and projectile power for record items come straight
			// from the record; base values apply only to kind 0.
			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetMeleePower(value);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).MeleePower;
		}
		
		public override float GetMeleeHitProbability(int value)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetMeleeHitProbability(value);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).MeleeHitProbability;
		}
		
		public override float GetProjectilePower(int value)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetProjectilePower(value);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).ProjectilePower;
		}
		
		public override Vector3 GetIconBlockOffset(int value, DrawBlockEnvironmentData environmentData)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetIconBlockOffset(value, environmentData);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).IconBlockOffset;
		}

		public override Vector3 GetIconViewOffset(int value, DrawBlockEnvironmentData environmentData)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetIconViewOffset(value, environmentData);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).IconViewOffset;
		}
		
		public override float GetIconViewScale(int value, DrawBlockEnvironmentData environmentData)
		{

			if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
			{
				return base.GetIconViewScale(value, environmentData);
			}
			return StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).IconViewScale;
		}
		
        public override BlockDebrisParticleSystem CreateDebrisParticleSystem(SubsystemTerrain subsystemTerrain, Vector3 position, int value, float strength)
        {

            if (StarCreature.GetBlockType(value, (int)StarCreature.PartBit.Space) == 0)
            {
                return base.CreateDebrisParticleSystem(subsystemTerrain, position, value, strength);
            }
            // Debris uses the base face-4 texture slot with the record's debris scale and colour.
            return new BlockDebrisParticleSystem(subsystemTerrain, position, strength, StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).DestructionDebrisScale, StarCreature.GetBlockData(value, (int)StarCreature.PartBit.Space).Color, base.GetFaceTextureSlot(4, value));
		}
		//修改工艺配方
		public override IEnumerable<CraftingRecipe> GetProceduralCraftingRecipes()
		{
			foreach (BlockData data in StarCreature.SBdictionary[Index])
			{
				// Each record with crafting id "ThorsHammer" gets a heat-level-1 recipe that
				// combines the "DwarfHammer" record on the machete block with the "YinQingZhiXin"
				// record on the diamond block.
				if (data.CraftingId ==  "ThorsHammer") {
					CraftingRecipe cr = new CraftingRecipe()
					{
						ResultCount = 1,
						ResultValue = Terrain.MakeBlockValue(Index, 0, StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), data.Index, 2)),
						RequiredHeatLevel = 1f,
						Description = "将引擎之心融入到矮人铁锤铸成雷神之锤。"
					};
					int dummy;
					// The out value is not read; only the returned record's Index is packed into
					// the ingredient data.
					int SBd2 = StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), StarCreature.GetBlockDataByCraftingID("DwarfHammer",out dummy).Index, 2);
					int SBd3 = StarCreature.SetBlockData(StarCreature.SetBlockType(0, 1, 2), StarCreature.GetBlockDataByCraftingID("YinQingZhiXin",out dummy).Index, 2);
					cr.Ingredients[0] = "diamondmachete:" + SBd2.ToString(CultureInfo.InvariantCulture);
					cr.Ingredients[1] = "diamond:" + SBd3.ToString(CultureInfo.InvariantCulture);
                    yield return cr;
				}
			}
			yield break;
		}
    }
}
