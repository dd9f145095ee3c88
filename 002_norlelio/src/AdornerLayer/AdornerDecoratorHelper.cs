/*
 * Attaches an adorner to a WPF element and shows or hides it through attached properties. Changing
 * AdornerLayer makes the element's Loaded event call AdornerCreat with the element's current
 * AdornerType, and changing AdornerType calls AdornerCreat directly. AdornerCreat runs through
 * DispatcherHelper.CheckBeginInvokeOnUI. It clears the element's existing adorners and builds a
 * class name from the executing assembly's name and the enum value's description. It then creates
 * that class with the element as constructor argument and adds it to the layer. IsAdorner sets the
 * Visibility of every adorner on the element and is also applied to each newly created one.
 */
using GalaSoft.MvvmLight.Threading;
using briredor.Tools;
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows;

namespace norlelio.AdornerLayer
{
    public class AdornerDecoratorHelper
    {
        /// <summary>
        /// 控制装饰器的显示与隐藏
        /// </summary>
        public static readonly DependencyProperty IsAdornersAdornerProperty =
           DependencyProperty.RegisterAttached("IsAdorner", typeof(bool), typeof(AdornerDecoratorHelper),
                   new FrameworkPropertyMetadata(true,
                   (o, n) =>
                   {
                       // Runs only when IsAdorner changes. It affects the adorners the element has
                       // at that moment. The default of true never raises it.
                       AdornerExplicitOrImplicit(o,(bool)n.NewValue);
                   }));

        //这个Adorner是不是生效？
        public static bool GetIsAdorner(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsAdornersAdornerProperty);
        }
        public static void SetIsAdorner(DependencyObject obj, bool value)
        {
            obj.SetValue(IsAdornersAdornerProperty, value);
        }


        /// <summary>
        /// 把设置的dependencyProperty附到AdornerLayer属性上，默认为null
        /// </summary>
        public static readonly DependencyProperty AdornerLayerProperty =
             DependencyProperty.RegisterAttached("AdornerLayer", typeof(DependencyProperty), typeof(AdornerDecoratorHelper), new UIPropertyMetadata(null, ControlEnble));
        public static DependencyProperty GetAdornerLayer(DependencyObject obj)
        {
            return (DependencyProperty)obj.GetValue(AdornerLayerProperty);
        }
        public static void SetAdornerLayer(DependencyObject obj, DependencyProperty value)
        {
            obj.SetValue(AdornerLayerProperty, value);
        }


        /// <summary>
        /// Called on every change of AdornerLayer. The stored DependencyProperty value is never
        /// read, so only the change matters. Creation waits for Loaded so the element is
        /// initialized and in the visual tree. Each change adds another Loaded handler.
        /// AdornerCreat clears existing adorners first, so repeated runs still leave one adorner of
        /// the current type.
        /// </summary>
        private static void ControlEnble(DependencyObject o, DependencyPropertyChangedEventArgs n)
        {
            //在初始化后，才触发创建layer事件
            var control = o as FrameworkElement;
            control.Loaded += new RoutedEventHandler((a, b) =>
            {
                // Reads AdornerType at load time, so a type set after AdornerLayer is still used.
                AdornerCreat(control, GetAdornerType(o));
            });
        }

        public static AdornerEnum GetAdornerType(DependencyObject obj)
        {
            return (AdornerEnum)obj.GetValue(AdornerTypeProperty);
        }
        public static void SetAdornerType(DependencyObject obj, AdornerEnum value)
        {
            obj.SetValue(AdornerTypeProperty, value);
        }
        /// <summary>
        ///  adorner类型
        /// </summary>
        public static readonly DependencyProperty AdornerTypeProperty =
              DependencyProperty.RegisterAttached("AdornerType", typeof(AdornerEnum), typeof(AdornerDecoratorHelper),
                      new FrameworkPropertyMetadata(AdornerEnum.IconAdorner,
                      (o, n) => AdornerCreat(o as FrameworkElement, (AdornerEnum)n.NewValue)));

        

        //这里的值有可能是不存在的
        private static void AdornerCreat(FrameworkElement control, AdornerEnum type)
        {
            try
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // An element that is not yet initialized is skipped here. The Loaded handler
                    // from ControlEnble creates the adorner later.
                    if (control.IsInitialized == false)
                        return;
                    control.UpdateLayout();

                    // GetAdornerLayer walks up the visual tree and returns null when no adorner
                    // layer is found above the element.
                    var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(control);
                    var ads = layer?.GetAdorners(control);
                    if (ads != null)
                    {
                        // Removes every adorner already on the element, so a change of type
                        // replaces the adorner instead of stacking a second one.
                        for (int i = ads.Length - 1; i >= 0; i--)
                        {
                            layer.Remove(ads[i]);
                        }
                    }
                    //1整合主类型和与之匹配的子类型,2 根据子类型判断具体实现
                    var adornerType = BuildType(Assembly.GetExecutingAssembly().GetName().Name + "." + type.GetDescription());//主类型与之相匹配
                    // BuildType emits an empty type whose FullName is the requested name, and only
                    // that name is used here. CreateInstance looks up a type of that name in the
                    // executing assembly, ignoring case, and passes the element to its
                    // constructor. For example, IconAdorner has the description text
                    // "AdornerLayer.IconAdorner". With an assembly named norlelio this gives
                    // "norlelio.AdornerLayer.IconAdorner", which matches IconAdorner(UIElement).
                    var adorner = Assembly.GetExecutingAssembly().CreateInstance(adornerType.FullName, true, BindingFlags.Default, null, new object[] { control }, null, null);//适配
                    // CreateInstance returns null when the assembly has no type of that name. In
                    // that case the old adorners stay removed and nothing new is shown.
                    if (adorner == null) return;//没有获取到不显示
                    layer.Add(adorner as System.Windows.Documents.Adorner);
                    // The IsAdorner callback fires only on change and may have run before this
                    // adorner existed, so the current false value is applied to the new adorner
                    // here.
                    if (!GetIsAdorner(control))//初始化控制显示与关闭，不管当前是否失效
                    {
                        AdornerExplicitOrImplicit(control, false);
                    }
                });

            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, MethodInfo.GetCurrentMethod().Name);
            }
        }


        /// <summary>
        /// Sets Visible or Collapsed on every adorner the layer holds for the element. Collapsing
        /// keeps the adorners in the layer, so a later true shows them again without rebuilding.
        /// </summary>
        private static void AdornerExplicitOrImplicit(object o, bool visible)
        {
            try
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var control = o as FrameworkElement;
                    if (!control.IsInitialized) return;
                    var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(control);
                    var ads = layer.GetAdorners(control);
                    if (ads == null) return;

                    for (int i = ads.Length - 1; i >= 0; i--)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            ads[i].Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                        });
                    }
                });
               
            }
            catch (Exception ex)
            {
                ErrorHelper.ErrorPutting(ex, MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// 动态创建类，以解决装饰器类型动态需求
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
        public static Type BuildType(string className)
        {
            // Each call defines a new dynamic assembly and module named MyDynamicAssembly. The
            // module holds one empty public class with the given name, is saved as
            // MyDynamicAssembly.dll, and the created type is returned. The type has no members and
            // no base other than object.
            AppDomain domain = System.Threading.Thread.GetDomain();
            AssemblyName assemblyName = new AssemblyName();
            assemblyName.Name = "MyDynamicAssembly";
            AssemblyBuilder assemblyBuilder = domain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave);
            ModuleBuilder builder = assemblyBuilder.DefineDynamicModule(assemblyName.Name, assemblyName.Name + ".dll");
            TypeBuilder typeBuilder = builder.DefineType(className, TypeAttributes.Public);
            Type type = typeBuilder.CreateType();
            assemblyBuilder.Save(assemblyName.Name + ".dll");
            return type;
        }
    }
}
