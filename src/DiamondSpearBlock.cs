/*
 * Replaces the base diamond spear at block index 116 with a block whose values can also stand for
 * variants described by StarCreature block data. Most overrides ask StarCreature.GetBlockType for
 * the value's type. Type 0 keeps the base spear behavior, while other types take their name,
 * category, combat numbers, icon offsets, drawing and debris from the variant's BlockData.
 * Variants keep their wear in bits 9 to 17 of the value's data, while type 0 goes through the base
 * damage methods.
 */
using Engine;
using Engine.Graphics;
using Game;
using System.Collections.Generic;
namespace Mod
{
	public class DiamondSpearBlock : Game.DiamondSpearBlock
	{
		public new const int Index = 116;
		public override void Initialize()
		{
			// Passes this index and the "LongWeaponData" key to StarCreature.BlockInit before the
			// base spear initializes.
			StarCreature.BlockInit(Index, "LongWeaponData");
			base.Initialize();
		}

		public override IEnumerable<int> GetCreativeValues()
		{
			yield return Terrain.MakeBlockValue(Index);
			// After the plain spear, one creative value is offered for each registered variant
			// whose CreativeData is not below zero. Its data is built by StarCreature.SetBlockData
			// from the variant's Index.
			foreach (BlockData blockData in StarCreature.SBdictionary[Index])
			{
				if (blockData.CreativeData > -1)
				{
					yield return Terrain.MakeBlockValue(Index, 0, StarCreature.SetBlockData(1, blockData.Index, 2));
				}
			}
		}

		public override string GetDisplayName(SubsystemTerrain subsystemTerrain, int value)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetDisplayName(subsystemTerrain, value);
			}
			return StarCreature.GetBlockData(value, 2).DisplayName;
		}

		public override string GetDescription(int value)
		{
			// Unlike the other overrides, the variant text is used only for type 1; every other
			// type, including 0, gets the base description.
			if (StarCreature.GetBlockType(value, 2) == 1)
			{
				return StarCreature.GetBlockData(value, 2).Description;
			}
			return base.GetDescription(value);
		}
		public override void DrawBlock(PrimitivesRenderer3D primitivesRenderer, int value, Engine.Color color, float size, ref Matrix matrix, DrawBlockEnvironmentData environmentData)
		{
			// Base spears draw their standalone mesh at twice the requested size.
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				BlocksManager.DrawMeshBlock(primitivesRenderer, m_standaloneBlockMesh, color, 2f * size, ref matrix, environmentData);
			}
			else
			{
				BlockData blockData = StarCreature.GetBlockData(value, 2);
				// Without a model name, a placeable variant with a nonzero Type draws as a cube,
				// and anything else draws as a flat sprite, tinted by the variant color and
				// emissive when EmissiveType is 1. With a model name, the first standalone mesh is
				// drawn. An empty Texture string means no texture is passed.
				if (blockData.ModelName == "")
				{
					if (blockData.IsPlaceable && blockData.Type != 0)
					{
						BlocksManager.DrawCubeBlock(primitivesRenderer, value, new Vector3(size), ref matrix, color, color, environmentData);
					}
					else
					{
						if (blockData.Texture != "")
						{
							BlocksManager.DrawFlatBlock(primitivesRenderer, value, blockData.Scale * size, ref matrix, ContentManager.Get<Texture2D>(blockData.Texture), color * blockData.Color, blockData.EmissiveType == 1, environmentData);
						}
						else
						{
							BlocksManager.DrawFlatBlock(primitivesRenderer, value, blockData.Scale * size, ref matrix, null, color * blockData.Color, blockData.EmissiveType == 1, environmentData);
						}
					}
				}
				else
				{
					if (blockData.Texture != "")
					{
						BlocksManager.DrawMeshBlock(primitivesRenderer, blockData.m_standaloneBlockMeshes[0], ContentManager.Get<Texture2D>(blockData.Texture), color * blockData.Color, blockData.Scale * size, ref matrix, environmentData);
					}
					else
						BlocksManager.DrawMeshBlock(primitivesRenderer, blockData.m_standaloneBlockMeshes[0], color, blockData.Scale * size, ref matrix, environmentData);
				}
			}
		}
		public override int GetDamage(int value)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetDamage(value);
			}
			// Variant wear lives in 9 bits starting at bit 9. For example, data 5120 (10 << 9)
			// reads as damage 10.
			return (Terrain.ExtractData(value) >> 9 & 0x1FF);
		}

		public override int SetDamage(int value, int damage)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
				return base.SetDamage(value, damage);
			int data = Terrain.ExtractData(value);
			data &= ~(0x1FF << 9);
			// Damage is clamped to 0..511 to fit the 9-bit field, so 600 is stored as 511. Other
			// data bits survive because only bits 9 to 17 were cleared above.
			data |= (MathUtils.Clamp(damage, 0, 511) << 9);
			return Terrain.ReplaceData(value, data);
		}
		public override string GetCategory(int value)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetCategory(value);
			}
			return StarCreature.GetBlockData(value, 2).Category;
		}
		public override float GetMeleePower(int value)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetMeleePower(value);
			}
			return StarCreature.GetBlockData(value, 2).MeleePower;
		}

		public override float GetMeleeHitProbability(int value)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetMeleeHitProbability(value);
			}
			return StarCreature.GetBlockData(value, 2).MeleeHitProbability;
		}

		public override float GetProjectilePower(int value)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetProjectilePower(value);
			}
			return StarCreature.GetBlockData(value, 2).ProjectilePower;
		}

		public override Vector3 GetIconBlockOffset(int value, DrawBlockEnvironmentData environmentData)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetIconBlockOffset(value, environmentData);
			}
			return StarCreature.GetBlockData(value, 2).IconBlockOffset;
		}

		public override Vector3 GetIconViewOffset(int value, DrawBlockEnvironmentData environmentData)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetIconViewOffset(value, environmentData);
			}
			return StarCreature.GetBlockData(value, 2).IconViewOffset;
		}

		public override float GetIconViewScale(int value, DrawBlockEnvironmentData environmentData)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.GetIconViewScale(value, environmentData);
			}
			return StarCreature.GetBlockData(value, 2).IconViewScale;
		}
		public override BlockDebrisParticleSystem CreateDebrisParticleSystem(SubsystemTerrain subsystemTerrain, Vector3 position, int value, float strength)
		{
			if (StarCreature.GetBlockType(value, 2) == 0)
			{
				return base.CreateDebrisParticleSystem(subsystemTerrain, position, value, strength);
			}
			// Variant debris uses the variant's debris scale and color, with the texture slot of
			// face 4.
			return new BlockDebrisParticleSystem(subsystemTerrain, position, strength, StarCreature.GetBlockData(value, 2).DestructionDebrisScale, StarCreature.GetBlockData(value, 2).Color, GetFaceTextureSlot(4, value));
		}
		public virtual float GetProjectileSpeed(int value)
		{
			// This has no type check. SubsystemStarCreatureBlockBehavior divides it by the base
			// ProjectileSpeed to rescale thrown variants.
			return StarCreature.GetBlockData(value, 2).ProjectileSpeed;
		}
	}
}
