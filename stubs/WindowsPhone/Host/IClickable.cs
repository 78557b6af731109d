// Stand-in glue: what the host's "click" reaches (app bar buttons and menu items, buttons, toolkit menu items).
namespace PhoneStandIn
{
    public interface IClickable
    {
        /// <summary>Raises Click as the phone does when the user taps the item (nothing when it is disabled).</summary>
        void PerformClick();
    }
}
