/*
 * Message key for Communicator built from a ViewModelMessages enum value. Equals and GetHashCode
 * both use the value's name, so two separately created instances for the same value act as one
 * dictionary key.
 */
namespace PSADTPackageWizard
{
    public class ViewModelMessage : ICommunicatorMessage
    {
        public ViewModelMessages MessageEnum { get; set; }

        public ViewModelMessage(ViewModelMessages messageEnum)
        {
            MessageEnum = messageEnum;
        }
        public string GetMessage()
        {
            return MessageEnum.ToString();
        }


        public override bool Equals(object obj)
        {
            ViewModelMessage other = obj as ViewModelMessage;
            if (other == null)
                return false;

            return other.GetMessage() == this.GetMessage();
        }

        public override int GetHashCode()
        {
            if (this.GetMessage() == string.Empty)
                return 0;
            
            return this.GetMessage().GetHashCode();
        }
        public override string ToString()
        {
            return this.GetMessage();
        }
    }
}
