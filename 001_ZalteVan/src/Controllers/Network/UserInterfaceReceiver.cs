/*
 * Receives game packets from the network, queues the ones naming a known call, and later replays
 * them as local calls. The constructor subscribes the object to the network game, so packets
 * arrive through Parse(string), are tokenized, and the token arrays are queued in order. Update
 * runs only the queue head, and only when the head's method type matches the filter. Before the
 * call it may reseed RandGen, so random results follow the seed the packet carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.Controllers.GameScene;
using NetworkGame.Packets;
using ZalteVan.DORVADEX.RandomNumbers;
using NetworkGame;

namespace ZalteVan.Controllers.Network {
    public class UserInterfaceReceiver : UserInterface, IPacketParser {

        /// <summary>
        /// Tokens for accepted packets, held in the order they arrived until Update runs them.
        /// </summary>
        readonly Queue<string[]> TokensQueue = new Queue<string[]>();

        public UserInterfaceReceiver(Context context, GameScene.GameScene gameScene)
            : base(context, gameScene) {

            NetworkGame.NetworkFacade.Game.SubscribeToGame(this);

        }

        protected override void SendPacketForThisMethod(string[] tokenArguments) {
        }

        bool Parse(string[] tokens) {
            string name;
            int seed;
            string[] args;
            TokensToNameSeedAndArguments(tokens, out name, out seed, out args);
            
            // Packets whose first token is not a CallDict key return false and are not queued.
            if (CallDict.Keys.Any(m => m == name)) {
             

                string str = "";
                foreach (string s in tokens) {
                    str += s + ".";
                }
                Lib.LogFile.Network.Log("Enqueue: " + str);

                TokensQueue.Enqueue(tokens);

                return true;
            }

            return false;
        }

        public void Update() {
            Update(null);
        }

        public void Update(string filterNetworkMethodStringValue) {
            if (TokensQueue.Count > 0) {

                string[] tokens = TokensQueue.Peek();
                string str = tokens.Aggregate("", (current, t) => current + (t + "|"));
                Lib.LogFile.Network.Log("Parse: " + str);

                string name;
                int seed;
                string[] args;
                TokensToNameSeedAndArguments(tokens, out name, out seed, out args);

                string methodType = NetworkMethodTypeDict[name];

                // A head of a different type stays queued and blocks every later entry. Update()
                // passes null, so it only runs entries whose mapped type is null.
                if (methodType != filterNetworkMethodStringValue) {
                    return;
                }

                //remove it right away so CallDispatcher can be reentrant.
                TokensQueue.Dequeue();

                // When the packet carries no seed, seed stays 0 and RandGen is still reseeded with
                // 0. Only a negative seed skips reseeding.
                if (seed >= 0)
                    RandGen.Seed(seed);


                object[] invokeParameters = {args}; //this ends up passed to the Call* method

                //make the call to the CallDictionary method dispatchers.
                foreach (string s in CallDict.Keys) {
                    if (s == name) {
                        CallDict[s].Invoke(this, invokeParameters);
                    }
                }
            } 
        }

        /// <summary>
        /// The first token is the name. The second token becomes the seed only if it parses as an
        /// int, and then it is dropped from the arguments. For example, ["Move","42","a"] gives
        /// seed 42 and args ["a"], while ["Move","a"] gives seed 0 and args ["a"].
        /// </summary>
        static void TokensToNameSeedAndArguments(string[] tokens, out string name, out int seed, out string[] tokenArguments) {
            seed = 0;
            var toks = new List<string>(tokens);
            toks.RemoveAt(0);
            try {
                seed = Convert.ToInt32(tokens[1]);
                toks.RemoveAt(0);
            }
            catch (ArgumentNullException) {
            }
            catch (System.FormatException) {
            }
            catch (IndexOutOfRangeException) {
            }
            catch (OverflowException) {
            }

            tokenArguments = toks.ToArray();

            name = tokens[0];
        }


        #region IPacketParser Members

        public bool Parse(string packet) {
            string[] tokens = NetworkGame.Packets.Packet.Tokenize(packet);
            return Parse(tokens);
        }

        #endregion

    }
}
