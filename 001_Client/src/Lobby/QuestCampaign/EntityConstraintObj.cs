/*
 * Names the entity whose finish is required, with parent chapter and campaign ids.
 */
namespace Client.Lobby.QuestCampaign
{
	public class EntityConstraintObj
	{
		public string EntityId{ get; set; }
		public string ParentChapterId{ get; set; }
		public string ParentCampaignId{ get; set; }
	}
}
