/*
 * Frames lobby text as packets made of tokens joined by '|' and ended with Environment.NewLine,
 * and Tokenize splits received text back into tokens.
 */
using System;

namespace NetworkGame.Packets {
    public class Packet {
        public static readonly string EndOfPacket = Environment.NewLine;
        private const char Divider = '|';
        private const string DividerString = "|";
        readonly String Text;

        public Packet(params string[] tokens) {
            // Validation finishes before any text is built, so a rejected token leaves no partial
            // packet.
            foreach (var token in tokens) {
                if (token == null)
                    continue;

                if (token.Contains(DividerString) == true) {
                    throw new System.ArgumentException("Token " + token + " contains a network token delimeter.");
                }
                if (token.Contains(EndOfPacket) == true) {
                    throw new System.ArgumentException("Token " + token + " contains a network packet delimeter.");
                }
            }
            bool first = true;
            // Null tokens are skipped without a divider, so the tokens "JOIN", null and "Bob"
            // produce "JOIN|Bob" followed by EndOfPacket.
            foreach (var token in tokens) {
                if (token == null)
                    continue;

                if (first == false) {
                    Text += Divider;
                }
                first = false;
                Text += token;
            }
            Text += EndOfPacket;
        }

        public Packet(string stringToMakePacket) {
            Text = stringToMakePacket;
        }
        /// <summary>
        /// Every end marker is removed, not just a trailing one, before the split on '|'. Text with
        /// no divider gives a one-element array.
        /// </summary>
        public static string[] Tokenize(string text)  {
            text = text.Replace(EndOfPacket, "");
            var str2 = text.Split(Divider);
            return str2;
        }
        public static implicit operator string(Packet item) {
            return item.Text;
        }
        public override string ToString() {
            return Text;
        }
    }
}
