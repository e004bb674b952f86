/*
 * Plain data holder for one creature entry: sort order, display text, model and texture names,
 * physical and combat figures, three flags and a loot list.
 */
using System.Collections.Generic;

namespace Mod
{
	public class BestiaryCreatureInfo
	{
		public int Order;
		public string DisplayName;
		public string Description;
		public string ModelName;
		public string TextureOverride;
		public float Mass;
		public float AttackResilience;
		public float AttackPower;
		public float MovementSpeed;
		public float JumpHeight;
		public bool IsHerding;
		public bool CanBeRidden;
		public bool HasSpawnerEgg;
		public List<ComponentDrop.Loot> Loot;
	}
}
