#pragma warning disable 1591

namespace PrivaLor.Droid {
    
    
    /// <summary>
    ///  リソース用クラスは、コンパイル済みアセット、UI リソース、その他のクラスへの
    ///  ライブ参照が含まれている静的プロパティから構成されます。これらによって、
    ///  型保護と IntelliSense のサポートがある
    ///  リソースへのアクセスが提供されます。
    ///  
    ///  このクラスはアプリケーションのビルド時に自動的に再構築されます
    ///  このクラスは手動で変更しないでください。
    ///  </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
    }
}
#pragma warning restore 1591
