namespace EltaVex.Properties
{
	/// <summary>
	///   一个强类型的资源类，用于查找本地化的字符串等。
	/// </summary>
	// 此类是由 StronglyTypedResourceBuilder
	// 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
	// 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
	// (以 /str 作为命令选项)，或重新生成 VS 项目。
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	 [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Style", "IDE0079:请删除不必要的忽略", Justification = "<挂起>")]
	public class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		/// <summary>
		///   返回此类使用的缓存的 ResourceManager 实例。
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((object)(resourceMan) == null)
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EltaVex.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		///   使用此强类型资源类，为所有资源查找
		///   重写当前线程的 CurrentUICulture 属性。
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap CT
		{
			get
			{
				object obj = ResourceManager.GetObject("CT", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap pic
		{
			get
			{
				object obj = ResourceManager.GetObject("pic", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap table
		{
			get
			{
				object obj = ResourceManager.GetObject("table", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap up
		{
			get
			{
				object obj = ResourceManager.GetObject("up", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap www
		{
			get
			{
				object obj = ResourceManager.GetObject("www", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 下载
		{
			get
			{
				object obj = ResourceManager.GetObject("下载", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 中尺度
		{
			get
			{
				object obj = ResourceManager.GetObject("中尺度", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 关闭
		{
			get
			{
				object obj = ResourceManager.GetObject("关闭", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 删除分节符
		{
			get
			{
				object obj = ResourceManager.GetObject("删除分节符", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 删除空行
		{
			get
			{
				object obj = ResourceManager.GetObject("删除空行", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 删页眉
		{
			get
			{
				object obj = ResourceManager.GetObject("删页眉", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 功率曲线
		{
			get
			{
				object obj = ResourceManager.GetObject("功率曲线", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 南丁玫瑰图
		{
			get
			{
				object obj = ResourceManager.GetObject("南丁玫瑰图", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 发电量B
		{
			get
			{
				object obj = ResourceManager.GetObject("发电量B", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 发电量G
		{
			get
			{
				object obj = ResourceManager.GetObject("发电量G", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 发电量R
		{
			get
			{
				object obj = ResourceManager.GetObject("发电量R", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 图表
		{
			get
			{
				object obj = ResourceManager.GetObject("图表", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 坐标转换
		{
			get
			{
				object obj = ResourceManager.GetObject("坐标转换", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 密
		{
			get
			{
				object obj = ResourceManager.GetObject("密", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 导入
		{
			get
			{
				object obj = ResourceManager.GetObject("导入", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 工程
		{
			get
			{
				object obj = ResourceManager.GetObject("工程", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 年
		{
			get
			{
				object obj = ResourceManager.GetObject("年", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 年度
		{
			get
			{
				object obj = ResourceManager.GetObject("年度", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 接地变
		{
			get
			{
				object obj = ResourceManager.GetObject("接地变", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 接地电阻
		{
			get
			{
				object obj = ResourceManager.GetObject("接地电阻", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 提示
		{
			get
			{
				object obj = ResourceManager.GetObject("提示", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 效率
		{
			get
			{
				object obj = ResourceManager.GetObject("效率", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 数据库
		{
			get
			{
				object obj = ResourceManager.GetObject("数据库", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 日
		{
			get
			{
				object obj = ResourceManager.GetObject("日", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 曲线图
		{
			get
			{
				object obj = ResourceManager.GetObject("曲线图", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 最大风
		{
			get
			{
				object obj = ResourceManager.GetObject("最大风", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 样式
		{
			get
			{
				object obj = ResourceManager.GetObject("样式", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 汇流箱
		{
			get
			{
				object obj = ResourceManager.GetObject("汇流箱", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 清理
		{
			get
			{
				object obj = ResourceManager.GetObject("清理", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 电缆
		{
			get
			{
				object obj = ResourceManager.GetObject("电缆", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 直方图
		{
			get
			{
				object obj = ResourceManager.GetObject("直方图", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 短路电流
		{
			get
			{
				object obj = ResourceManager.GetObject("短路电流", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 空气密度
		{
			get
			{
				object obj = ResourceManager.GetObject("空气密度", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 箱变
		{
			get
			{
				object obj = ResourceManager.GetObject("箱变", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 组串
		{
			get
			{
				object obj = ResourceManager.GetObject("组串", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 组串分配
		{
			get
			{
				object obj = ResourceManager.GetObject("组串分配", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 组件
		{
			get
			{
				object obj = ResourceManager.GetObject("组件", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 触电
		{
			get
			{
				object obj = ResourceManager.GetObject("触电", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 计算器
		{
			get
			{
				object obj = ResourceManager.GetObject("计算器", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 逆变器
		{
			get
			{
				object obj = ResourceManager.GetObject("逆变器", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 间距
		{
			get
			{
				object obj = ResourceManager.GetObject("间距", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 防雷接地
		{
			get
			{
				object obj = ResourceManager.GetObject("防雷接地", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}

		/// <summary>
		///   查找类似 (Bitmap) 的 System.Drawing.Bitmap 类型的本地化资源。
		/// </summary>
		public static System.Drawing.Bitmap 集电线路
		{
			get
			{
				object obj = ResourceManager.GetObject("集电线路", resourceCulture);
				return ((System.Drawing.Bitmap)(obj));
			}
		}
	}
}
