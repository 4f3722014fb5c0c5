namespace ALDATO.AuthorizationSvcReference {


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CompositeType")]
    public partial class CompositeType : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool BoolValue { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StringValue { get; set; }
    }
}
