/*
 * Event data naming the process state reached after a change.
 */
using System;


namespace ALDATO.EcoSystem {


    public class ProcessStateChangedEventArgs : EventArgs {
        public ProcessStateChangedEventArgs() {
        }


        public ProcessState NewProcessState { get; set; }
    }


}
