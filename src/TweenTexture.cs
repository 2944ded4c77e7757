using System;
using System.Linq;
using System.Drawing;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Render;
using Tweener;

namespace Tweener
{
	public class TweenTexture : ICloneable
	{
		public double[] factors;
		public int colorTheme;
		public bool discrete;
		public bool zebra;
		public Bitmap bm;
		public string filePath;

		private static double attenuate( double t ) { return (0.05 + 0.9 * t); }
		public TweenTexture( int colorTheme, double[] factorsa, bool discrete, bool zebra )
		{
			this.colorTheme = colorTheme;
			this.discrete = discrete;
			this.zebra = zebra;

			this.factors = (double[]) factorsa.Clone();

			// Pads single-digit themes, so theme 7 gives the key "07".
			var s = ( colorTheme < 10 ? "0" : "" ) + colorTheme.ToString();

			bm = TweenerG.GetIcon( s , true );


			if( bm == null )
				return;

			var c = Color.Black;

			if( discrete || zebra )
			{
				bool turn = false; 

				double lastY = 0;

				// Empty factors leave the loaded bitmap unedited.
				if( !factors.Any() ) 
					return;

				foreach ( var y in factors )
				{
					// Bands alternate: with factors {0.5} and width 100, zebra blackens columns
					// 0–49 but not 50–99.
					turn = !turn;
					for( int i = (int) ( lastY * bm.Width ); i < (int) ( y * bm.Width ); i++ )
						for( int j = 0; j < bm.Height; j++ )
						{
							if( zebra && turn ) 
								bm.SetPixel( i, j, c );

							if( discrete ) 
								bm.SetPixel( i, j, bm.GetPixel( (int) ( lastY * bm.Width ) , j ) );
						}

					lastY = y;
				}

				
				turn = !turn;

				// Covers the columns after the last factor, taking discrete colors from the
				// rightmost column.
				for( int i = (int) ( factors.Last() * bm.Width ); i < bm.Width; i++ )
					for( int j = 0; j < bm.Height; j++ )
					{
						if( zebra && turn ) 
							bm.SetPixel( i, j, c );

						if( discrete ) 
							bm.SetPixel( i, j, bm.GetPixel( bm.Width - 1 , j ) );
					}
				
			}

		}

		public DisplayMaterial ToDisplayMaterial()
		{
			var dm = new DisplayMaterial();

			dm.IsTwoSided = true;
			var tex = ToDOTexture();
			
			dm.SetBitmapTexture( tex , false );
			dm.SetBitmapTexture( tex , true );

			dm.Shine = 1.0;
			return ( dm );
		}

		public Texture ToDOTexture()
		{
			return ( RenderTexture.NewBitmapTexture( bm , Rhino.RhinoDoc.ActiveDoc ).SimulatedTexture(RenderTexture.TextureGeneration.Disallow, -1 , null ).Texture() );
		}

		public object Clone()
        {
			// Reloads and rebuilds the bitmap from the theme instead of copying bm.
			return ( new TweenTexture( colorTheme , factors , discrete , zebra ) );
        }
	}
}
