/*
 * Two heroic kinds: single level or campaign.
 */
namespace Entities.Components
{
    public enum HeriocType
    {
        SingleLevel, Campaign
    }
}
