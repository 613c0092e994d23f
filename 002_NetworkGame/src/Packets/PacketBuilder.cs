/*
 * Accumulates received text and splits off one end-marker-terminated packet at a time, leaving any
 * incomplete tail buffered for later AddText calls.
 */
using System;
using System.Text.RegularExpressions;

namespace NetworkGame.Packets {
    class PacketBuilder {
        String ReceivedText = "";

        public void AddText(string t) {
            ReceivedText += t;
        }

        public string PopPacket() {
            if (ReceivedText.Contains(Packet.EndOfPacket) == false) {
                return null;
            }

            var result = Regex.Split(ReceivedText, Packet.EndOfPacket);

            var head = result[0];
            if (string.IsNullOrEmpty(head) == false) {
                // For a buffer of "a|b" + EndOfPacket + "c", head is "a|b". The head and one
                // marker are removed, which leaves "c" waiting.
                ReceivedText = ReceivedText.Remove(0, head.Length + Packet.EndOfPacket.Length);
                return head;
            } else {
                ReceivedText = ReceivedText.Remove(0, Packet.EndOfPacket.Length);
                return PopPacket();
            }
        }
    }
}
