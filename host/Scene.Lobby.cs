/*
 * Builds the lobby panel from three groups: a keypad under ConnectControls, voice and device
 * toggles under InRoomControls, and room buttons on the panel itself. Set then hands these objects
 * to the LobbyPanel's fields by name. The panel also goes back to lobbyController. The method
 * takes lobbyController and managers, so BuildManagers has to run first.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Host
{
    /// <summary>
    /// The lobby panel: this phone's and the partner's codes, the keypad, the room buttons and the
    /// voice controls.
    /// </summary>
    public partial class Scene
    {
        private CustomPanel BuildLobbyPanel()
        {
            var panel = Panel<LobbyPanel>("LobbyPanel", PanelType.Lobby);
            var go = panel.gameObject;
            var playerText = Label(go, "PlayerCodeText");
            var partnerText = Label(go, "PartnerCodeText");

            var connectControls = Child(go, "ConnectControls");
            var digits = Child(connectControls, "Digits");
            // Keys are laid out three to a row in the order of DigitsPanel.DIGITS: index 4 goes to
            // column 1, row 1. Column 3 stays free for the clear button at (3, 0).
            for (int i = 0; i < DigitsPanel.DIGITS.Length; i++)
            {
                string digit = DigitsPanel.DIGITS[i].ToString();
                Button3D<UIButton3D>(digits, "Digit" + digit, i % 3, i / 3, null).SetLabelText(digit);
            }
            // The digit buttons get no click handler here; DigitsPanel is added to their parent
            // afterwards.
            digits.AddComponent<DigitsPanel>();
            Button3D<UIButton3D>(connectControls, "ClearCodeButton", 3, 0, null, lobbyController.OnClearPinButtonClick).SetLabelText("CLEAR");

            var inRoomControls = Child(go, "InRoomControls");
            var pushToTalk = Button3D<UIPushButton3D>(inRoomControls, "PushToTalkButton", 0, 0, null).SetLabelText("TALK") as UIPushButton3D;
            // The push button gets an event object of its own for the end of a press, so listeners
            // can be added to it later.
            pushToTalk.OnClickEnd = new UnityEvent();
            var voice1 = Toggle3D(inRoomControls, "VoiceToggle1", 1, 0, null, null, false, true);
            var voice2 = Toggle3D(inRoomControls, "VoiceToggle2", 2, 0, null, null, false, true);
            // Of the three toggles, only the device display toggle gets a callback here, and it
            // passes that toggle's changes to NetworkController.
            var deviceDisplay = Toggle3D(inRoomControls, "DeviceDisplayToggle", 3, 0, null,
                managers.GetComponent<NetworkController>().SetDeviceSyncOverNetwork, true, true);

            var enterRoom = Button3D<UIButton3D>(go, "EnterRoomButton", 3, 1, null);
            // The object is named LastRoomButton, calls OnLastRoomButtonClick, and is stored as
            // the panel's leaveRoomButton.
            var leaveRoom = Button3D<UIButton3D>(go, "LastRoomButton", 3, 2, null, lobbyController.OnLastRoomButtonClick);
            Button3D<UIButton3D>(go, "LobbyBackButton", 3, 3, StringKey.BACK, lobbyController.OnBackButtonClick);

            Set(panel, "playerText", playerText, "partnerText", partnerText, "inRoomControls", inRoomControls,
                "connectControls", connectControls, "enterRoomButton", enterRoom, "leaveRoomButton", leaveRoom,
                "pushToTalkButton", pushToTalk, "voiceToggle1", voice1, "voiceToggle2", voice2,
                "deviceDisplayToggle", deviceDisplay);
            // The cast is needed because Panel returns the panel as a CustomPanel.
            lobbyController.LobbyPanel = (LobbyPanel)panel;
            return panel;
        }
    }
}
