namespace __XamlGeneratedCode__ {
    [Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Resources\\Styles\\Styles.xaml")]
    [Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute((Microsoft.Maui.Controls.Xaml.XamlCompilationOptions)2)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    public partial class __TypeF14A12F83C2E0853 : global::Microsoft.Maui.Controls.ResourceDictionary {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        public __TypeF14A12F83C2E0853() {
            this.InitializeComponent();
}
    }
}
