/*
 * Polls Unity's internet reachability every ten seconds from a coroutine that Initialize starts,
 * and exposes the result as CurrentStatus. CurrentStatus reads no_connection until the first poll.
 */
using System.Collections;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    public class NetStatService : IInitializable
    {
        public enum Status
        {
            no_connection,
            mobile_3g,
            mobile_4g,
            wifi,
            lan
        }

        [Inject] private CoroutineRunner _runner;

        public Status CurrentStatus { get; set; }

        public void Initialize()
        {                                     
            CurrentStatus = Status.no_connection;
            _runner.Run(CheckConnectionRoutine());
        }
        
        private IEnumerator CheckConnectionRoutine()
        {
            while(true)
            {
                // Carrier data is reported as mobile_3g and local network as wifi. This loop never
                // sets mobile_4g or lan.
                switch (Application.internetReachability)
                { 
                    case NetworkReachability.NotReachable:
                        CurrentStatus = Status.no_connection;
                        break;
                    case NetworkReachability.ReachableViaCarrierDataNetwork:
                        CurrentStatus = Status.mobile_3g;
                        break;
                    case NetworkReachability.ReachableViaLocalAreaNetwork:
                        CurrentStatus = Status.wifi;
                        break;
                }
                // Real-time seconds, so the polling rate ignores Time.timeScale.
                yield return new WaitForSecondsRealtime(10);
            }
        }
    }
}
