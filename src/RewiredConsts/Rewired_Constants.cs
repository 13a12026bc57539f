/*
 * Gives action, action category and player ids as compile-time integer constants, so code can
 * refer to them by name instead of raw numbers. Each action and player constant carries a
 * Rewired.Dev attribute with a friendly name, and each action attribute also names the category
 * "Default", whose id is 0 in Category. Because these are const fields, their values are copied
 * into calling code when it compiles, so changing one means rebuilding every assembly that reads
 * it.
 */
using UnityEngine;

namespace RewiredConsts {
    /// <summary>
    /// Action ids run from 0 to 16 with no gaps or repeats, so the next free id is 17.
    /// </summary>
    public static class Action {
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuBack")]
        public const int MenuBack = 0;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuConfirm")]
        public const int MenuConfirm = 1;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuUp")]
        public const int MenuUp = 2;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuDown")]
        public const int MenuDown = 3;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuLeft")]
        public const int MenuLeft = 4;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="MenuRight")]
        public const int MenuRight = 5;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Pause")]
        public const int Pause = 6;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ChangeUser")]
        public const int ChangeUser = 7;
        /// <summary>
        /// The friendly name in each attribute matches the constant's own name throughout this
        /// class.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ToggleHideRoomCode")]
        public const int ToggleHideRoomCode = 8;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ShowDebugConsole")]
        public const int ShowDebugConsole = 9;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ClearDebugConsole")]
        public const int ClearDebugConsole = 10;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="Skip")]
        public const int Skip = 11;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="ViewVoiceChatOptions")]
        public const int ViewVoiceChatOptions = 12;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="SwitchLeftPoster")]
        public const int SwitchLeftPoster = 13;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="SwitchRightPoster")]
        public const int SwitchRightPoster = 14;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="SwitchLeftPicture")]
        public const int SwitchLeftPicture = 15;
        [Rewired.Dev.ActionIdFieldInfo(categoryName="Default", friendlyName="SwitchRightPicture")]
        public const int SwitchRightPicture = 16;
    }
    
    /// <summary>
    /// Default holds id 0, the only category here and the one every action attribute names.
    /// </summary>
    public static class Category {
        public const int Default = 0;
    }
    
    /// <summary>
    /// Numbered player ids count up from 0 with no gaps, while System sits far outside that range
    /// so it cannot collide with them.
    /// </summary>
    public static class Player {
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
        public const int System = 9999999;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="System")]
        public const int Player0 = 0;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player1")]
        public const int Player1 = 1;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player2")]
        public const int Player2 = 2;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player3")]
        public const int Player3 = 3;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player4")]
        public const int Player4 = 4;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player5")]
        public const int Player5 = 5;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player6")]
        public const int Player6 = 6;
        /// <summary>
        /// Player7 is the highest numbered id, so together with Player0 there are eight numbered
        /// players.
        /// </summary>
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName="Player7")]
        public const int Player7 = 7;
    }
}
