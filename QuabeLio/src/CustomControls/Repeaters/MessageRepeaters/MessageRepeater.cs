using SharedUI.Controls.Repeaters;
namespace QuabeLio.CustomControls.Repeaters.MessageRepeaters
{
    public class MessageRepeater : RenritoRepeater<ClientMessageTemplate, ClientMessageItem>
    {
        /// <summary>
        /// Passed straight to RenritoRepeater, here with 0.
        /// </summary>
        public MessageRepeater() : base(0) { }
    }
}
