/*
 * Gives Photon a MonoBehaviour to deliver its callbacks to, and passes each one, with its
 * arguments unchanged, to Handler. It holds no state and makes no decisions, so what a callback
 * does depends entirely on the IPunCallbacks implementation assigned to Handler. PUNNetService
 * creates it on a persistent GameObject and assigns itself as Handler.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Shared.DordaTec.PUN
{
    /// <summary>
    /// PUN finds these methods by name on MonoBehaviours, so each must keep Photon's exact callback
    /// name and signature.
    /// </summary>
    public class PUNEventReceiver : Photon.MonoBehaviour
    {
        /// <summary>
        /// Must be set before the first Photon callback reaches this component; every method
        /// dereferences it without a null check.
        /// </summary>
        public IPunCallbacks Handler;

        public void OnConnectedToPhoton()
        {
            Handler.OnConnectedToPhoton();
        }

        public void OnLeftRoom()
        {
            Handler.OnLeftRoom();
        }

        public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            Handler.OnMasterClientSwitched(newMasterClient);
        }

        /// <summary>
        /// codeAndMsg arrives as Photon builds it, an error code and a message, and is not
        /// inspected here.
        /// </summary>
        public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            Handler.OnPhotonCreateRoomFailed(codeAndMsg);
        }

        public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            Handler.OnPhotonJoinRoomFailed(codeAndMsg);
        }

        public void OnCreatedRoom()
        {
            Handler.OnCreatedRoom();
        }

        public void OnJoinedLobby()
        {
            Handler.OnJoinedLobby();
        }

        public void OnLeftLobby()
        {
            Handler.OnLeftLobby();
        }

        /// <summary>
        /// Fires when connecting fails, while OnConnectionFail fires when an established connection
        /// drops; both pass the cause on unchanged.
        /// </summary>
        public void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            Handler.OnFailedToConnectToPhoton(cause);
        }

        public void OnConnectionFail(DisconnectCause cause)
        {
            Handler.OnConnectionFail(cause);
        }

        public void OnDisconnectedFromPhoton()
        {
            Handler.OnDisconnectedFromPhoton();
        }

        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            Handler.OnPhotonInstantiate(info);
        }

        public void OnReceivedRoomListUpdate()
        {
            Handler.OnReceivedRoomListUpdate();
        }

        public void OnJoinedRoom()
        {
            Handler.OnJoinedRoom();
        }

        public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            Handler.OnPhotonPlayerConnected(newPlayer);
        }

        public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            Handler.OnPhotonPlayerDisconnected(otherPlayer);
        }

        public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            Handler.OnPhotonRandomJoinFailed(codeAndMsg);
        }

        public void OnConnectedToMaster()
        {
            Handler.OnConnectedToMaster();
        }

        public void OnPhotonMaxCccuReached()
        {
            Handler.OnPhotonMaxCccuReached();
        }

        /// <summary>
        /// This Hashtable is Photon's own type from ExitGames.Client.Photon, not
        /// System.Collections.Hashtable.
        /// </summary>
        public void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {
            Handler.OnPhotonCustomRoomPropertiesChanged(propertiesThatChanged);
        }

        public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            Handler.OnPhotonPlayerPropertiesChanged(playerAndUpdatedProps);
        }

        public void OnUpdatedFriendList()
        {
            Handler.OnUpdatedFriendList();
        }

        public void OnCustomAuthenticationFailed(string debugMessage)
        {
            Handler.OnCustomAuthenticationFailed(debugMessage);
        }

        public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
            Handler.OnCustomAuthenticationResponse(data);
        }

        /// <summary>
        /// OperationResponse is Photon's raw response object, forwarded without reading its code.
        /// </summary>
        public void OnWebRpcResponse(OperationResponse response)
        {
            Handler.OnWebRpcResponse(response);
        }

        /// <summary>
        /// viewAndPlayer is an untyped array passed through as is; Handler decides how to read it.
        /// </summary>
        public void OnOwnershipRequest(object[] viewAndPlayer)
        {
            Handler.OnOwnershipRequest(viewAndPlayer);
        }

        public void OnLobbyStatisticsUpdate()
        {
            Handler.OnLobbyStatisticsUpdate();
        }

        public void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
        {
            Handler.OnPhotonPlayerActivityChanged(otherPlayer);
        }

        public void OnOwnershipTransfered(object[] viewAndPlayers)
        {
            Handler.OnOwnershipTransfered(viewAndPlayers);
        }
    }
}
