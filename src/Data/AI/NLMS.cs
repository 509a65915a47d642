using System;
namespace ChartSellaVik.Data.AI
{
	/// <summary>
	/// Normalised LMS filter. Each Train call moves w along the input by err times mu, divided by
	/// the input's power, so the step size does not depend on how large the input is.
	/// </summary>
	public class NLMS
	{
		public double[] w;//coefficient of w array
		double sq,se,count;//same formula from paper
		double last_output;
		public NLMS(int inputs)
		{
			w = new double[inputs];
		}
		public NLMS()
		{
		}
		/**
		 * if w hasn't been inisialize yet, initialize it
		 */
		private void Setup(double[] inputs){
			// w takes its length from the first input it sees. Any later input of a different
			// length throws, in Train or in inner.
			if (w == null) {
                w = new double[inputs.Length];
                
			}
		}
		/**
		 * evaluate the inputs from user
		   input an array of doubles
		   return a output double as an estimation of input based on coefficient
		   Doesn't change coeficient
		 */
		public double Evaluate(double[] input){
			Setup(input);//initialize w if not yeat done
			return inner (input, w);//evaluate and return the result
		}
		/**
		 * input the inputs as well as the target output
		   Train: 
		   Inputs: double array, output value that we want 
		   This is where the algorithm is performed to adjust the w[] based on the error
		 */
		public void Train(double[] input, double output){
			Setup (input);//initialize w if havent
			if (input.Length != w.Length) {
				throw new Exception("Input don't match in length");
			}

			// The error is measured before w changes in this call.
			double err = output - Evaluate(input);//eror

			//calculate the power of input in normalized algorithm
			double inputnormsq = inner (input, input);
			
			double mu = 1;//mu is the variable coefficient to control learning rate
			// On the first call mu stays 1. After that, mu is the summed squared change in the
			// target divided by the summed squared error. For example, sq = 2 and se = 4 give mu =
			// 0.5.
			if (count > 0) {
				se +=  err * err;
                sq += Math.Pow(output - last_output, 2);
				if (se > 0) mu = sq / se;
			}
			count++;
			last_output = output;
			// The 1e-12 keeps the step finite when the input is all zeros, because inputnormsq is
			// then 0.
			for (int i =0;i<w.Length;i++)
                w[i] = w[i]+(mu/(1e-12+inputnormsq))*err* input[i];

            
		}
		/**
		   a b is the things that you want to inner product
		   Math equation: it is just a summation of the product
		   Output: result of the inner product of two things
		   How it works:
			  in order to calculate the inner product of two array
			      take the first element of array1 and multiply it by the first element in array2
				  take second element of array1 and multiply it by the second element in array2
				  ...
				  summm all the product
		 */
		private double inner(double[] a, double[] b){
			if (a.Length != b.Length){//if two input isnt in same length, then you cant inner product 
				throw new Exception("Inputs don't match in length");
			}
			double sum = 0;//initialize the sum = 0
           
            for (int i = 0; i < a.Length; i++)//take the product at each term in the array array
				sum += a[i]*b[i];
			return sum;//return the sum cuz we want to store the result of the summation
		}
	}
}
