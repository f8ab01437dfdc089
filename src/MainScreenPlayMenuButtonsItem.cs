/*
 * Gives the play-menu buttons their own MenuElement type, with no added behaviour.
 */
namespace Pankapu
{
    public class MainScreenPlayMenuButtonsItem : MenuElement
    {
    }
}
