/*
 * Normalizes a handwriting pattern in place and returns 18 shape features. Points are first scaled
 * into a surface of about 300 units and smoothed. They are then shifted so the bounding box starts
 * at the origin, while x and y projection histograms are built. Centroids and one-sided spreads of
 * those histograms give quadratic axis mappings and linear weights that split each axis into outer
 * and central shares. A weighted second projection splits ink into three overlapping bands per
 * axis, and each band yields features and its own mapping. Output blends those band mappings to
 * move every point onto a size-by-size grid, and the fields carry weights and band projections
 * between these steps within one Normalize call.
 */
using System;
using System.Linq;


namespace Recognizer.OfflineFeatures
{
	public class Normalizer
	{
		const int N=300; // The constant is given in the couture N=300

		/// <summary>
		/// Bounds for the centroid's relative position in GetBasicQuadFunction. At either bound the
		/// parabola's vertex falls exactly on a box edge (0 or 1), so clamping keeps the mapping
		/// monotonic across the box.
		/// </summary>
		const double Cmin = 0.292893;
		const double Cmax = 0.707107;
		
		/// <summary>
		/// First-pass quadratic coefficients for x and y; slot 3 holds the vertex position written
		/// by GetQuadFunction.
		/// </summary>
		double[] ax;
		double[] ay;

		/// <summary>
		/// Per-axis weights indexed by coordinate: row 0 is the outer share (0.75 at index 0, 0 at
		/// the centroid) and row 1 is its complement.
		/// </summary>
		double[][] wx;
		double[][] wy;

		/// <summary>
		/// Weighted projections for three overlapping bands: 0 before the centroid, 1 central, 2
		/// after it.
		/// </summary>
		double[][] proxj;
		double[][] proyj;

		int boxSize = 64;

		public Normalizer()
		{
			ax=new double[4];
			ay=new double[4];

			wx=new double[2][];
			wy=new double[2][];

			proxj=new double[3][];
			proyj=new double[3][];
		}
		/// <summary>
		/// Returns six values per band: left spread, right spread and centroid for x, then the same
		/// for y, each scaled by 255 over the longer box side.
		/// </summary>
		public short[] Normalize(Pattern pattern, int size)
		{
			#region setParamsOld
			// Scaling and smoothing come first, so the bounding box and projections below are
			// measured on the scaled, smoothed points.
			NormalizeOld(pattern);
			Smoothing(pattern);
			#endregion

			#region Using the histograms of projection to find the weight

			pattern.SetPatternBounding();
			Pattern.BoundingBox bounding=pattern.Bounding;
			
			int dx=(int)(bounding.right-bounding.left+1);
			int dy=(int)(bounding.bottom-bounding.top+1);
			
			double[] prox=new double[dx*3];
			double[] proy=new double[dy*3];
			
			// This also shifts every point by the box's left and top, and all later steps index
			// arrays with these shifted coordinates.
			GetProjection(pattern,prox,proy);

			double	x_c,y_c,d0,d1,d01,d02;	
			// The x total is used as the divisor for both axes. In this unweighted pass each
			// segment adds the same mass to both histograms.
			double	tmp=GetCentroid(prox,dx,out x_c);
			GetCentroid(proy,dy,out y_c);			
			GetBiMoment(prox,dx,ref x_c,out d0,out d1,tmp);			
			GetBiMoment(proy,dy,ref y_c,out d01,out d02,tmp);
			
			GetQuadFunction(d0,x_c,d1,this.ax);
			GetQuadFunction(d01,y_c,d02,this.ay);

			for(int i=0;i<3;i++)
			{
				if(i<2)
				{		
					wx[i]=new double[dx];
					wy[i]=new double[dy];
				}
				proxj[i]=new double[dx];
				proyj[i]=new double[dy];
			}

			// d1 reaches one past the far edge, so the outer weight stays under 0.75 at the last
			// index.
			GetWeight(wy,dy,y_c,dy-y_c+1);
			GetWeight(wx,dx,x_c,dx-x_c+1);

			#endregion Using the histograms of projection to find the weight

			#region normalization one time

			// Needs the weights above and the first-pass centroids, because each pixel is split
			// between bands by its side of the centroid.
			GetProjection(pattern,x_c,y_c);

			// Total first-pass spread per axis; Output uses their ratio to set the aspect.
			int dcx=(int)(d0+d1);
			int dcy=(int)(d01+d02);

			// Saved because the band loop overwrites x_c and y_c, and Output must split points at
			// the same centroid the band projections used.
			double	x_normalizedImg=x_c;
			double	y_normalizedImg=y_c;

			short[] features=new short[6*3];
			// Per-band coefficient arrays; these locals hide the ax and ay fields.
			double[][] ax=new double[3][];
			double[][] ay=new double[3][];
			
			int maxD=dx>dy?dx:dy;// get size of normalized Img 

			for(int i=0;i<3;i++)
			{			
				ax[i]=new double[4];
				ay[i]=new double[4];

				tmp=GetCentroid(proxj[i],dx,out x_c);
				// The weighted x and y projections have different totals.
				double tmpY=GetCentroid(proyj[i],dy,out y_c);

				GetBiMoment(proxj[i],dx,ref x_c,out d0,out d1,tmp);
				GetBiMoment(proyj[i],dy,ref y_c,out d01,out d02,tmpY);	

				GetQuadFunction(d0,x_c,d1,ax[i]);
				GetQuadFunction(d01,y_c,d02,ay[i]);

				// Example: d0 = 30 with maxD = 150 gives (30/150)*255 = 51.
				features[i*6]=(short)((d0/maxD)*255);
				features[i*6+1]=(short)((d1/maxD)*255);
				features[i*6+2]=(short)((x_c/maxD)*255);  
				features[i*6+3]=(short)((d01/maxD)*255);
				features[i*6+4]=(short)((d02/maxD)*255);
				features[i*6+5]=(short)((y_c/maxD)*255);
			}

			Output(pattern,size,ax,ay,dcx,dcy,x_normalizedImg,y_normalizedImg);

			#endregion

			return features;

		}
		
		/// <summary>
		/// Scales points so the longer box side spans about 290 units, centred on 150. Sides up to
		/// 32 are scaled as if 192 long, and sides from 33 to 63 as if 64. Example: a 20 by 10 box
		/// gets 290/192 ≈ 1.51, and shiftX = (int)(150 - 10*1.51) = 134.
		/// </summary>
		void NormalizeOld(Pattern pattern)
		{
			if(pattern.Strokes.Count==0)
			{
				return;
			}
			// Getting Bounding box
			pattern.SetPatternBounding();
			Pattern.BoundingBox boundingBox=pattern.Bounding;
			
			int tmpInt=(int)(boundingBox.right-boundingBox.left+1);
			int tmpInt2=(int)(boundingBox.bottom-boundingBox.top+1);
			int maxSide=Math.Max(tmpInt,tmpInt2);
			
			if(maxSide*2<=boxSize)// GetSize from -_expectedSize and +_expectedSize
			{
				maxSide=boxSize*3;
			}
			else if(boxSize>maxSide)
			{
				maxSide=boxSize;
			}
			
			float scaleFactor=290.0f/(float)maxSide;
			int shiftX=(int)((150.0f)-(((float)tmpInt/2))*scaleFactor);
			int shiftY=(int)((150.0f)-(((float)tmpInt2/2))*scaleFactor);
			

			for(int i=0;i<pattern.Strokes.Count;i++)
			{
				for(int j=0;j<pattern.Strokes[i].Count;j++)
				{
					#region Store Stroke Normalized Values to Pattern
					// store normalized stroke within the surface
					Point pt=pattern.Strokes[i][j];
					pt.X=(int)((pt.X-boundingBox.left)*scaleFactor+shiftX);
					pt.Y=(int)((pt.Y-boundingBox.top)*scaleFactor+shiftY);
					pattern.Strokes[i][j]=pt;
					#endregion Store Stroke Normalized Values to Pattern
				}
			}			
		}

		/// <summary>
		/// Smoothing pattern
		/// </summary>
		void Smoothing(Pattern pattern)
		{		
			// Reads point 0, so each stroke needs at least one point; strokes with fewer than
			// three points stay unchanged.
			for (int s=0;s<pattern.Strokes.Count;s++)
			{
				#region Get normalized x,y
				int x;
				int y,i;
				Point pt2;
				Point pFirst=pattern.Strokes[s][0];
				x=(int)pFirst.X;
				y=(int)(pattern.Strokes[s][0].Y);
				#endregion Get normalized x,y

				for (i=1;i<pattern.Strokes[s].Count-1;i++)
				{
					#region Set value
					Point p=pattern.Strokes[s][i];
					pt2=pattern.Strokes[s][i+1];
					int x1=(int)p.X;
					int y1=(int)p.Y;
					// Weights 0.3, 0.4 and 0.3 go to the previous, current and next point; the two
					// end points never move.
					p.X=(int)(0.3*x+0.4*x1+0.3*pt2.X);
					p.Y=(int)(0.3*y+0.4*y1+0.3*pt2.Y);
					pattern.Strokes[s][i]=p;
					#endregion Set value

					#region Set Normalized value
					// Keeps the unsmoothed point as the next predecessor, so each point averages
					// original neighbours, not already smoothed ones.
					x=x1;
					y=y1;
					#endregion Set Normalized value
				}
				
			}
		}		
	
		#region Using the histogram of projections to find the weights

		/// <summary>
		/// Adds each segment's span to both histograms, passing the ranges in ascending order, then
		/// moves the stored box to start at the origin.
		/// </summary>
		void GetProjection(Pattern pattern,double[] proXj,double[] proyj)
		{
			Pattern.BoundingBox bounding=pattern.Bounding;
			int left=(int)bounding.left;
			int top=(int)bounding.top;
			#region get x and y histogram of projection
			for(int i=0;i<pattern.Strokes.Count;i++)
			{			
				// A single-point stroke only gets the +1 after the inner loop, at its own
				// position.
				Point pt=pattern.Strokes[i][0];
				pt.X=pt.X-left;
				pt.Y=pt.Y-top;
				pattern.Strokes[i][0]=pt;
				int x0=(int)pt.X;
				int y0=(int)pt.Y;

				for(int j=1;j<pattern.Strokes[i].Count;j++)
				{
					Point pt2=pattern.Strokes[i][j];
					pt2.X=pt2.X-left;
					pt2.Y=pt2.Y-top;
					pattern.Strokes[i][j]=pt2;

					int x1=(int)pt2.X;
					int y1=(int)pt2.Y;
					
					#region Get Projection
					
					if(x0<x1)
					{
						if(y0<y1)
						{
							SetProjection(proXj,proyj,x0,x1,y0,y1);
						}
						else
						{
							SetProjection(proXj,proyj,x0,x1,y1,y0);
						}
					}
					else
					{
						if(y0<y1)
						{
							SetProjection(proXj,proyj,x1,x0,y0,y1);
						}
						else
						{
							SetProjection(proXj,proyj,x1,x0,y1,y0);
						}
					}
						
					#endregion get projection
					
					x0=x1;
					y0=y1;
					// A joint is covered by both segments meeting there, so one unit is removed.
					// The +1 after the loop restores the stroke's final point, which no later
					// segment repeats.
					proXj[x0]=proXj[x0]-1;
					proyj[y0]=proyj[y0]-1;
				}
				proXj[x0]=proXj[x0]+1;
				proyj[y0]=proyj[y0]+1;
			}

			#endregion get x and y histogram of projection

			bounding.right=bounding.right-bounding.left;
			bounding.bottom=bounding.bottom-bounding.top;
			bounding.left=0;
			bounding.top=0;
			pattern.Bounding=bounding;
		}

		/// <summary>
		/// Example: x 2..5 and y 0..1 give tmpX = 4 and tmpY = 2, so each of 4 x cells gets 1 and
		/// each of 2 y cells gets 2. Both axes receive 4.
		/// </summary>
		void SetProjection(double[] proxj,double[] proyj,int x0,int x1,int y0,int y1)
		{
			int i;
			int tmpX=x1-x0+1;
			int tmpY=y1-y0+1;
			
			double maxXY=Math.Max(tmpX,tmpY);
			
			double	scaleX=maxXY/tmpX;
			double	scaleY=maxXY/tmpY;

			for(i=x0;i<=x1;i++)
			{
				proxj[i]=proxj[i]+scaleX;
			}
			for(i=y0;i<=y1;i++)
			{
				proyj[i]=proyj[i]+scaleY;
			}
			
		}

		
		/// <summary>
		/// Returns the histogram's total mass and sets c to the mass-weighted mean index. A total
		/// of 0.0001 or less leaves c at 0.
		/// </summary>
		double GetCentroid(double[] pro,int l,out double c)
		{
			c=0;

			int	t;
			double	tmp=0.0;
			double	pro2;

			for(t=0;t<l;t++)
			{
				pro2=pro[t];
				if(pro2!=0)
				{
					tmp+=pro2;
					c+=t*pro2;
				}
			}

			if(tmp>0.0001)
			{
				c/=tmp;
			}
			else
			{
				c=0;
			}
			return tmp;
		}

		/// <summary>
		/// Squared distances from c are summed over indices below (int)c and from (int)c up. Each
		/// side is divided by the whole mass, not its own, and becomes 2.6 times the square root.
		/// Example: sum 10 and a left total of 40 give d0 = 2.6*2 = 5.2.
		/// </summary>
		void GetBiMoment(double[] pro,int l,ref double c,out double d0,out double d1,double sum)
		{
			int	t;
			int	ic=(int)c;
			double	tmp=0.0;
			double	pro2;
			
			for(t=0;t<ic;t++)
			{
				pro2=pro[t];
				if(pro2!=0)
				{
					double	tmp2=(double)(t)-c;
					tmp+=tmp2*tmp2*pro2;
				}
			}

			if(sum>0.0001)
			{
				tmp/=sum;
			}
			if(tmp<0.0001)
			{
				tmp=0.0;
			}
			d0=2.6*Math.Sqrt(tmp);

			tmp=0.0;
			for(t=ic;t<l;t++)
			{
				pro2=pro[t];
				if(pro2!=0)
				{
					double	tmp2;
					tmp2=(double)(t)-c;
					tmp+=tmp2*tmp2*pro2;
				}
			}

			if(sum>0.0001)
			{
				tmp/=sum;
			}
			if(tmp<0.0001)
			{
				tmp=0.0;
			}
			d1=2.6*Math.Sqrt(tmp);
		}

		/// <summary>
		/// Builds a quadratic in the original coordinate that maps c - d0 to 0, c to 0.5 and c + d1
		/// to 1, and writes its vertex to x[3]. A zero span gives the constant 0.5.
		/// </summary>
		void GetQuadFunction(double d0,double c,double d1,double[] x)
		{
			d0=(double)c-d0;
			d1=(double)c+d1;
			
			if(Math.Abs(d0-d1)<=1.0e-6)
			{
				x[0]=0.0;
				x[1]=0.0;
				x[2]=0.5;
				return;
			}
			
			double	d=d1-d0;

			GetBasicQuadFunction((c-d0)/d,x);

			// Substitutes u = (X - d0)/d into x[0]*u*u + x[1]*u and expands the result in powers
			// of X.
			double	tmp=x[0]/(d*d);
			double	tmp2=x[1]/(d);
					
			double pd0=(double)tmp*d0;

			x[0]=tmp;
			x[1]=tmp2-2.0*pd0;
			x[2]=-tmp2*d0+pd0*d0;

			// A flat parabola (centroid exactly mid-span) leaves x[3] as it was.
			// GetQuadFunctionResult ignores it then, since x[0] is 0.
			if(tmp!=0.0)
			{
				x[3]=-x[1]/(2.0*tmp);
			}
		}

		/// <summary>
		/// Fits f(u) = x[0]*u*u + x[1]*u with f(0) = 0, f(1) = 1 and f(c) = 0.5. Example: c = Cmin
		/// gives -1 and 2, so f(u) = 2u - u*u, with its vertex at u = 1.
		/// </summary>
		void GetBasicQuadFunction(double c,double[] x)
		{
			if(c<Cmin)
			{
				c=Cmin;
			}
			else if(c>Cmax)
			{
				c=Cmax;
			}

			double d=2.0*c;

			x[0]=(1.0-d)/(d*(c-1.0));
			x[1]=1.0-x[0];
		}

		/// <summary>
		/// Fills w[0] with two lines: 0.75 at index 0 falling to 0 at c, then rising by 0.75 over
		/// d1. Example: c = 10 gives w[0][5] = 0.375 and w[1][5] = 0.625.
		/// </summary>
		void GetWeight(double[][] w,int l,double c,double d1)
		{
			double t1,t2;

			if(c>0.0)
			{
				t1=-0.75/c;
				t2=-c*t1;
			}
			else
			{
				t1=0;
				t2=0;
			}

			int	i;
			int	ic=(int)c;
			// Rounds c up, so the left line covers every index below c.
			if(ic<c)
			{
				 ic++;
			}
			for(i=0;i<ic;i++)
			{
				w[0][i]=t1*(double)(i)+t2;
			}

			t1=0.75/d1;
			t2=-c*t1;
			for(i=ic;i<l;i++)
			{
				w[0][i]=t1*(double)(i)+t2;
			}

			for(i=0;i<l;i++)
			{
				w[1][i]=1.0-w[0][i];
			}
		}

		#endregion Using the histograms of projections to find the weights


		#region SectorJMethodImage

		/// <summary>
		/// Walks each segment pixel by pixel into the band projections. A segment leaves out its
		/// end pixel, which the next one starts from, and the short overload adds each stroke's
		/// last point once.
		/// </summary>
		void GetProjection(Pattern pattern,double x_c,double y_c)
		{
			for(int h=0;h<pattern.Strokes.Count;h++)
			{
				Point pt=pattern.Strokes[h][0];
				int x0=(int)pt.X;
				int y0=(int)pt.Y;
				
				for(int i=1;i<pattern.Strokes[h].Count;i++)
				{
					Point pt2=pattern.Strokes[h][i];
					int x1=(int)pt2.X;
					int y1=(int)pt2.Y;
					SetProjection(proxj,proyj,x_c,y_c,x0,x1,y0,y1,wx,wy);

					x0=x1;
					y0=y1;
				}
				SetProjection(proxj,proyj,x_c,y_c,x0,y0,wx,wy);				
			}
		}

		/// <summary>
		/// Steps column by column, filling rows up to the rounded row of the next column. Example:
		/// (0,0) to (2,0) gives delta = 1/3 and adds (0,0) and (1,0) but not (2,0).
		/// </summary>
		void SetProjection(double[][] prox,double[][] proy,double x_c,double y_c,int x0,int x1,int y0,int y1,double[][] wx,double[][] wy)
		{
			int	sx,sy,dx,dy;

			if(x0<=x1)
			{
				sx=1;
			}
			else 
			{
				sx=-1;
			}

			if(y0<=y1)
			{
				sy=1;
			}
			else 
			{
				sy=-1;
			}

			// Adding the step keeps dx non-zero, so a vertical segment gives delta = dy.
			dx=x1-x0+sx;
			dy=y1-y0+sy;

			float delta=(float)(dy)/(float)(dx);
			int	x=x0,tmp3=y0;

			while(true)
			{
				int	x_tmp=x+sx;
				int	y_tmp=(int)(y0+((double)(x_tmp-x0)*delta+0.5));
				// Keeps the rounded row from passing y1 in the direction of travel.
				if(sy>0)
				{
					if(y_tmp>=y1)
					{
						y_tmp=y1;
					}
				}
				else
				{
					if(y_tmp<y1)
					{
						y_tmp=y1;
					}
				}

				if((x==x1)&&(tmp3==y1))
				{
					return;
				}

				// Pixels above y_c feed band 0 with the outer weight and the rest feed band 2,
				// while every pixel feeds band 1 with the central weight. The y side uses x
				// against x_c.
				if(tmp3<y_c)
				{
					prox[0][x]+=wy[0][tmp3];
					prox[1][x]+=wy[1][tmp3];
				}
				else
				{
					prox[1][x]+=wy[1][tmp3];
					prox[2][x]+=wy[0][tmp3];
				}
				if(x<x_c)
				{
					proy[0][tmp3]+=wx[0][x];
					proy[1][tmp3]+=wx[1][x];
				}
				else
				{
					proy[1][tmp3]+=wx[1][x];
					proy[2][tmp3]+=wx[0][x];
				}
								
				// Fills the rows between this column's row and the next, leaving out the target
				// row (drawn at the next column) and the segment end.
				while(tmp3!=y_tmp)
				{
					tmp3=tmp3+sy;

					if((tmp3==y_tmp)||((x==x1)&&(tmp3==y1)))
					{
						break;
					}

					if(tmp3<y_c)
					{
						prox[0][x]+=wy[0][tmp3];
						prox[1][x]+=wy[1][tmp3];
					}
					else
					{
						prox[1][x]+=wy[1][tmp3];
						prox[2][x]+=wy[0][tmp3];
					}
					if(x<x_c)
					{
						proy[0][tmp3]+=wx[0][x];
						proy[1][tmp3]+=wx[1][x];
					}
					else
					{
						proy[1][tmp3]+=wx[1][x];
						proy[2][tmp3]+=wx[0][x];
					}
				}
				if(x==x1)
				{
					return;
				}
				x=x_tmp;
			}
		}

		void SetProjection(double[][] prox,double[][] proy,double x_c,double y_c,int x,int y,double[][] wx,double[][] wy)
		{
			if(y<y_c)
			{
				prox[0][x]+=wy[0][y];
				prox[1][x]+=wy[1][y];
			}
			else
			{
				prox[1][x]+=wy[1][y];
				prox[2][x]+=wy[0][y];
			}
			if(x<x_c)
			{
				proy[0][y]+=wx[0][x];
				proy[1][y]+=wx[1][x];
			}
			else
			{
				proy[1][y]+=wx[1][x];
				proy[2][y]+=wx[0][x];
			}
		}

		/// <summary>
		/// h2 is the span used for x and w2 the span used for y. The larger of w and h gets size -
		/// 2, the other that times sqrt(sin(1.5708*ratio)). Example: size 64 and ratio 0.5 give
		/// (int)(62*0.841 + 0.5) = 52.
		/// </summary>
		void Output(Pattern pattern,int size,double[][] a1,double[][] a2,int w,int h,double x_c,double y_c)
		{			
			int	edge=1;
			int	iEdge=size-edge*2;
			int	w2,h2;
			
			if(w>h)
			{
				w2=(int)(iEdge*Math.Sqrt(Math.Sin(1.5708*(double)(h)/(double)(w)))+0.5);
				h2=iEdge;
			}
			else if(w<h)
			{
				w2=iEdge;
				h2=(int)(iEdge*Math.Sqrt(Math.Sin(1.5708*(double)(w)/(double)(h)))+0.5);
			}
			else
			{
				h2=iEdge;
				w2=iEdge;
			}
			// Offsets that centre each span in the grid.
			int	l1=(size-h2)/2;
			int	t=(size-w2)/2;

			for(int i=0;i<pattern.Strokes.Count;i++)
			{
				for(int j=0;j<pattern.Strokes[i].Count;j++)
				{
					Point pt=pattern.Strokes[i][j];
					int	x=(int)pt.X;
					int y=(int)pt.Y;

					double	d;

					// Blends the point's band mapping (0 above y_c, 2 below) with the central one.
					// The row weights sum to 1, so d lies between the two mapped values.
					if(y<y_c)
					{
						d=GetQuadFunctionResult(a1[0],x)*wy[0][y]+GetQuadFunctionResult(a1[1],x)*wy[1][y];
					}
					else
					{
						d=GetQuadFunctionResult(a1[2],x)*wy[0][y]+GetQuadFunctionResult(a1[1],x)*wy[1][y];
					}
			
					if(d<0.0)
					{
						d=0.0;
					}
					else if(d>=1.0)
					{
						d=1.0;
					}

					int	xx=(int)(d*h2+0.5+l1);

					double	d2;
					if(x<x_c)
					{
						d2=GetQuadFunctionResult(a2[0],y)*wx[0][x]+GetQuadFunctionResult(a2[1],y)*wx[1][x];
					}
					else
					{
						d2=GetQuadFunctionResult(a2[2],y)*wx[0][x]+GetQuadFunctionResult(a2[1],y)*wx[1][x];
					}

					if(d2<0.0)
					{
						d2=0.0;
					}
					else if(d2>=1.0)
					{
						d2=1.0;
					}

					int	yy=(int)(d2*w2+0.5+t);

					pt.X=xx;
					pt.Y=yy;
					pattern.Strokes[i][j]=pt;
				}
			}
		}

		#region svm

		/// <summary>
		/// Evaluates the quadratic after holding x at the vertex on its falling side, so the result
		/// never decreases as x grows. With a[0] equal to 0 it is linear and a[3] is unused.
		/// </summary>
		double GetQuadFunctionResult(double[] a,double x)
		{
			if(a[0]>0)
			{
				if(x<a[3])
				{
					x=a[3];
				}
			}
			else if(a[0]<0)
			{
				if(x>a[3])
				{
					x=a[3];
				}
			}

			return (a[0]*x+a[1])*x+a[2];
		}
		#endregion svm
		
		#endregion SectorJMethodImage
	}
}
