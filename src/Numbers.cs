namespace RenneNix {
    using System;
    /// <summary>
    /// All members are static, so one value is shared by every derived class in the process.
    /// Nothing here frees the memory the pointers refer to.
    /// </summary>
    public class Numbers {
        /// <summary>
        /// Serial number
        /// </summary>
        protected static String serialnumber { get; set; }
        /// <summary>
        /// Registration code
        /// </summary>
        protected static String registrationcode { get; set; }
        /// <summary>
        /// Activation code
        /// </summary>
        protected static String activationcode { get; set; }
        /// <summary>
        /// Pointer to serialnumber
        /// </summary>
        protected static IntPtr pointerStrSerialnumber { get; set; }
        /// <summary>
        /// Pointer to registrationcode
        /// </summary>
        protected static IntPtr pointerStrRegistrationcode { get; set; }
        /// <summary>
        /// Pointer to activationcode
        /// </summary>
        protected static IntPtr pointerStrActivationcode { get; set; }
    }
}
