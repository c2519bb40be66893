/*
 * Each equipment slot takes one byte of itemHash, holding the item id plus one, so 0 means empty
 * and PeekItem gives -1. Item 4 in MeleeWeapon stores 5 in the second byte (5 << 8 = 1280). Item 0
 * in PrimaryWeapon then adds 1 in the low byte, giving 1281.
 */
using Client.Game.Items;
using Xunit;

namespace Client.Tests.Game {
	public class EquipmentTests {
		[Fact]
		public void EquipmentPacksOneBytePerSlotAndUnpacksIt() {
			var equipment = new Equipment();
			equipment.EquipItem(4, EquipmentSlotType.MeleeWeapon);
			Assert.Equal(5 << 8, equipment.itemHash);
			equipment.EquipItem(0, EquipmentSlotType.PrimaryWeapon);
			Assert.Equal((5 << 8) | 1, equipment.itemHash);

			var copy = new Equipment();
			copy.EquipFromHash(equipment.itemHash);
			Assert.Equal(4, copy.PeekItem(EquipmentSlotType.MeleeWeapon));
			Assert.Equal(0, copy.PeekItem(EquipmentSlotType.PrimaryWeapon));
			Assert.Equal(-1, copy.PeekItem(EquipmentSlotType.Drone));

			equipment.UnequipItem(EquipmentSlotType.PrimaryWeapon);
			Assert.Equal(5 << 8, equipment.itemHash);
			equipment.UnequipAll();
			Assert.Equal(0, equipment.itemHash);
			Assert.Equal(EquipmentSlotType.None, Equipment.GetEquipmentSlotType(SlotType.NonEquipable));
		}
	}
}
