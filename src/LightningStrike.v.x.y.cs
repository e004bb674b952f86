/*
 * Holds position, brightness, attacker and attack power for one lightning strike.
 */
using Engine;
using Game;
namespace Mod {
	//供给雷电载具候选参数类
	public class LightningStrike
	{
		internal Vector3? LightningStrikePosition;
		internal float LightningStrikeBrightness;
		internal ComponentCreature Attacker;
		internal float AttackPower;
	}
}
