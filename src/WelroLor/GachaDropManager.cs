using Rendavio;
using System.Collections.Generic;

namespace WelroLor
{
	public class GachaDropManager : DropManager
	{
		public override void GenerateDrops(Dictionary<string, Dictionary<DropDescription, int>> dropResults = null)
		{
			// First, generate the drops
			base.GenerateDrops(dropResults);
			// Then regroup material drops of the same type
			RegroupMaterialDrops();
		}
	}
}
