/*
 * Menu screens, from main and settings through campaign to workshop.
 */
namespace UI.GameMenu
{
    public enum MenuEnum
    {
        Main, Settings, Profile, 
        Campaign, Skirmish, Briefing, Load,
        Workshop
    }
}
